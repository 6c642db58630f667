/*
 * Plain data for one recorded target hit: where it landed and its score.
 */
using UnityEngine;

public class TargetPracticeHit {
    
    public Vector2  hitPosition;
    public float    score;
}
