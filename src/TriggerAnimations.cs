using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays a one-shot animation on a group of objects: sets the trigger on each Animator (this
/// object's own when the list is empty) and plays the default clip of each legacy Animation.
/// </summary>
public class TriggerAnimations : MonoBehaviour
{
    public string triggerName = "Trigger";
    public List<Animator> animators = new List<Animator>();
    public List<Animation> animations = new List<Animation>();

    public void Trigger()
    {
        if (animators.Count == 0 && animations.Count == 0)
        {
            Animator own = GetComponent<Animator>();
            if (own != null)
            {
                animators.Add(own);
            }
        }

        foreach (Animator animator in animators)
        {
            if (animator != null)
            {
                animator.SetTrigger(triggerName);
            }
        }
        foreach (Animation animation in animations)
        {
            if (animation != null)
            {
                animation.Play();
            }
        }
    }
}
