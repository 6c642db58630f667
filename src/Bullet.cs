/*
 * Pairs a bullet's transform with its trail renderer in one object.
 */
using UnityEngine;


    
internal class Bullet {
    public Transform transform;
    public TrailRenderer trailRenderer;
    
    public Bullet(Transform transform, TrailRenderer trailRenderer) {
        this.transform = transform;
        this.trailRenderer = trailRenderer;
    }
}
