/*
 * Exposes Unity-style StartCoroutine and StopCoroutine so callers can run coroutines through any
 * implementer.
 */
using System.Collections;
using UnityEngine;

namespace Galnovia.Interfaces
{
    public interface ICoroutable
    {
        Coroutine StartCoroutine(IEnumerator routine);
        void StopCoroutine(IEnumerator routine);
    }
}
