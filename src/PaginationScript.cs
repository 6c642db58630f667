/*
 * Lays out one page dot per challenge mission set, with at least one dot, placing them in a row
 * between the previous-world and next-world controls. Every LateUpdate it highlights the dot
 * matching the current world.
 */
using System.Collections.Generic;
using UnityEngine;

public class PaginationScript : MonoBehaviour
{
    private List<UISprite> dotsList = new List<UISprite>();
    [SerializeField]
    private UISprite dot;
    [SerializeField]
    private GameObject nextWorld;
    [SerializeField]
    private GameObject previousWorld;

    private const float separationWidth = 0.15f;

    void Start()
    {
        SetupDots(ChallengeMissionSetSlot.AllSets.missionSets.Count);
    }

    void LateUpdate()
    {
        MatchCurrentWorldWithDots();
    }

    void MatchCurrentWorldWithDots()
    {
        for (int i = 0; i < dotsList.Count; i++)
        {
            // The current world's dot is fully opaque and all others are drawn at 0.3 alpha.
            dotsList[i].alpha = ChallengeMissionSetSlot.CurrentWorld == i ? 1f : 0.3f;
        }
    }

    /// <summary>
    /// Example with 3 sets and previousWorld at x 0: the serialized dot moves to 0.15, clones are
    /// placed at 0.30 and 0.45, and the loop ends with dotsIndex 3, putting nextWorld at 0.15 +
    /// 0.45 = 0.60.
    /// </summary>
    void SetupDots(int dots)
    {
        dotsList.Clear();

        if (dots < 1)
            dots = 1;

        dotsList.Add(dot);
        dot.transform.position = new Vector3(previousWorld.transform.position.x + separationWidth, dot.transform.position.y, dot.transform.position.z);

        int dotsIndex = 1;
        for (; dotsIndex < dots; dotsIndex++)
        {
            UISprite newDot = Instantiate(dot,
                new Vector3(dot.transform.position.x + (separationWidth * dotsIndex), dot.transform.position.y,
                    dot.transform.position.z), Quaternion.identity);
            // Setting parent through the property keeps the clone's world position. The scale is
            // then reset to 1 after reparenting.
            newDot.transform.parent = this.gameObject.transform;
            newDot.transform.localScale = new Vector3(1, 1, 1);
            dotsList.Add(newDot);
        }
        nextWorld.transform.position = new Vector3(dot.transform.position.x + (separationWidth * dotsIndex), 
            previousWorld.transform.position.y,
            previousWorld.transform.position.z);
    }
}
