/*
 * On each enable, picks one of the texts at random for the UIText and turns literal backslash-n
 * pairs into real line breaks.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;


[RequireComponent(typeof(UIText))]
public class BossTextRandomizer : MonoBehaviour
{
    public RandomBossTexts texts;

    void OnEnable() {
        if (texts != null && texts.texts.Length > 0) {
            string chosenText = texts.texts[UnityEngine.Random.Range(0, texts.texts.Length)];
            chosenText = chosenText.Replace("\\n", "\n");
            GetComponent<UIText>().text = chosenText;
        }
    }
}
