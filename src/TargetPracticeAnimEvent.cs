/*
 * On start, adds an animation event at the end of the second clip of this object's Animator
 * controller; when that event fires, CleanDecalsEvent clears the assigned target board.
 */
using UnityEngine;

public class TargetPracticeAnimEvent : MonoBehaviour {
    
    [SerializeField]
    private AnimatedTargetBoard TargetPractice;
    
    public void Start()
    {
        AnimationClip anim_clip = null;
        Animator animator = null;
        AnimationEvent evt = null;
        
        evt = new AnimationEvent();
        evt.functionName = "CleanDecalsEvent";
        animator = GetComponent<Animator>();
        // Index 1 requires the controller to have at least two clips.
        anim_clip = animator.runtimeAnimatorController.animationClips[1];
        // The event is placed at the clip's full length, so it fires as the clip ends.
        evt.time = anim_clip.length;
        anim_clip.AddEvent(evt);
    }
    
    public void CleanDecalsEvent(int i)
    {
        TargetPractice.CleanTargetBoard();
    }
}
