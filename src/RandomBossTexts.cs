/*
 * Asset that stores a configurable array of text strings.
 */
using UnityEngine;

[System.Serializable]
public class RandomBossTexts : ScriptableObject
{
    public string[] texts;
}
