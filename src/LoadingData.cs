/*
 * Pairs a running coroutine with its purpose, hiding or an external request, and keeps an optional
 * callback for failures.
 */
using System;
using UnityEngine;

internal class LoadingData
{
    public LoadingType Type;
    public Coroutine LoadingCoroutine;
    public Action OnFailed;

    public LoadingData(Coroutine coroutine, LoadingType type, Action onFailed = null)
    {
        LoadingCoroutine = coroutine;
        Type = type;
        OnFailed = onFailed;

    }

    public enum LoadingType
    {
        forHiding,
        externalRequest
    }
}
