/*
 * On Awake, schedules each clip to play through NGUITools after its paired delay, but only when
 * clips and delays are non-null and equal in length.
 */
using UnityEngine;

public class AudioClipsPlayOnAwake : MonoBehaviour {
  public AudioClip[] clips;
  public float[] delays;

  void Awake() {
    if (clips != null && delays != null && clips.Length == delays.Length) {
      for (int i = 0; i < clips.Length; ++i) {
        var clip = clips[i];
        var delay = delays[i];
        UnityHelpers.Delayed.Call(delay, () => {
          NGUITools.PlaySound(clip);
        });
      }
    }
  }
}
