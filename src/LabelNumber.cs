/*
 * Treats the child objects, sorted with GameObjectComparer, as alternatives with one active at a
 * time: setup shows the first, and SetIndex switches the active child and returns it. Setup runs
 * from Awake or the first SetIndex, whichever comes first, and the inited flag stops it from
 * running twice.
 */
using System.Collections.Generic;
using UnityEngine;

public class LabelNumber : MonoBehaviour {

    List<GameObject> numbers;

    int currentIndex;

    bool inited;

    private void Awake()
    {
        if (!inited)
        {
            Init();
        }
    }

    private void Init()
    {
        numbers = new List<GameObject>();
        foreach (Transform t in gameObject.transform)
        {
            numbers.Add(t.gameObject);
        }

        numbers.Sort(new GameObjectComparer());

        foreach (GameObject go in numbers)
        {
            go.SetActive(false);
        }
        // Requires at least one child, since the first sorted child is shown by default.
        numbers[0].SetActive(true);
        inited = true;
    }
	
	public GameObject SetIndex(int index)
    {
        if (!inited)
        {
            Init();
        }

        if (index < 0 || index > numbers.Count - 1)
        {
            DDebug.LogError("Wrong index: " + index, LogTags.defaultTag);
        }
        // currentIndex starts at 0, which matches the child shown during setup.
        numbers[currentIndex].SetActive(false);

        currentIndex = index;
        GameObject result = numbers[currentIndex];
        result.SetActive(true);
        return result;
    }
}
