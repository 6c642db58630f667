/*
 * Stores an animation state set together with bone paths, a layer and a blend weight as a
 * ScriptableObject asset. Clone builds a fresh instance whose state set comes from the set's own
 * Clone, while the bonesPaths array is reused and isClone is set. Destroy tears down the owned set
 * first and then destroys this object.
 */
using UnityEngine;

[System.Serializable]
public class AnimationMix : ScriptableObject {
    public AnimationStateSet animationSet;
    public string[] bonesPaths;
    public bool recursive;
    public bool isClone;

    public int layer=1;
    public float weight=0.5f;
    public AnimationMix Clone() {
        AnimationMix mix = ScriptableObject.CreateInstance<AnimationMix>();
        mix.animationSet = animationSet.Clone ();
        mix.bonesPaths = bonesPaths;
        mix.layer = layer;
        mix.weight = weight;
        mix.recursive = recursive;
        mix.isClone = true;
        return mix;
    }
    public void Destroy() {
        if (animationSet) {
            animationSet.Destroy ();
            animationSet = null;
        }
        // Resolves to UnityEngine.Object.Destroy, removing this ScriptableObject instance.
        Destroy (this);
    }
    public void InitRuntime() {
        animationSet.InitRuntime ();
    }
}
