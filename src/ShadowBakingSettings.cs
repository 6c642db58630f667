/*
 * Per-object inputs for ShadowBaking: shadow types, wall layout, size multipliers and offsets,
 * plus lists holding the projector objects it last created for this object.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShadowBakingSettings : MonoBehaviour
{
    public ShadowType type;
    public ShadowType wallType;
    public WallShadowDecals wallDecals;

    public float shadowSize = 1.5f;
    public float shadowThickness = 0.1f;
    public float wallSize = 1.2f;
    public float wallHeight = 0.5f;
    public float customWallYOffset;

    public List<GameObject> shadowFloorProjectors = new List<GameObject>();
    public List<GameObject> shadowWallProjectors = new List<GameObject>();

    public Vector3 optionalPositionOffset = Vector3.zero;
}
