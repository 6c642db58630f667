// Stand-in for Camera Path Animator (CameraPathAnimator): plain; play, pause, stop and seek keep their state, nothing moves.
using UnityEngine;

/// <summary>Keeps whether it plays and where on the path it stands (0..1); moves no camera.</summary>
public class CameraPathAnimator : MonoBehaviour
{
    public bool isPlaying { get; private set; }
    public float percentage { get; private set; }

    public void Play() { isPlaying = true; }
    public void Pause() { isPlaying = false; }

    public void Stop()
    {
        isPlaying = false;
        percentage = 0f;
    }

    public void Seek(float value) { percentage = Mathf.Clamp01(value); }
}
