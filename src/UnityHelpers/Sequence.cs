using UnityEngine;
using System;
using System.Collections;
using UnityHelpers;

namespace UnityHelpers {
  /// <summary>
  /// Runs finite-time actions one after another on the same target. The duration is the sum of the
  /// non-zero child durations. Any zero-length child switches the completion test to checking every
  /// child. Step advances only the current child, and when it finishes, exits it and enters the
  /// next one, handing over the unused time. Children are added through the constructors or
  /// AddAction and are expected to be FiniteTimeAction instances.
  /// </summary>
  public class Sequence : ActionInterval  {
    /// <summary>
    /// The number of child actions, or 0 if there is no list.
    /// </summary>
    public int amount {
      get {
        return actions == null?0:actions.Count;
      }
    }
    private ArrayList actions;
    /// <summary>
    /// -1 means the sequence has not been entered yet. After entry it indexes the child currently
    /// running.
    /// </summary>
    int currentIndex = -1;
    /// <summary>
    /// Set once any child has zero duration. From then on, elapsed time alone cannot decide
    /// completion.
    /// </summary>
    bool hasInstantActions;
    /// <summary>
    /// Starts empty with zero duration. AddAction grows the duration as children are appended.
    /// </summary>
    public Sequence () : base(0)
    {
        actions = new ArrayList();
    }
    /// <summary>
    /// Keeps the caller's list itself rather than a copy, so later changes to that list affect the
    /// sequence.
    /// </summary>
    public Sequence (ArrayList array) : base(0)
    {
        actions = array;
        foreach(FiniteTimeAction action in actions) {
            if(action.duration == 0) hasInstantActions = true;
            else duration += action.duration;
        }
    }
    /// <summary>
    /// Example: children of 1 s, 0 s and 2 s give a duration of 3 s, with hasInstantActions set.
    /// </summary>
    public Sequence (params FiniteTimeAction[] list) : base(0)
    {
        actions = new ArrayList(list);
        foreach(FiniteTimeAction action in actions) {
            if(action.duration == 0) hasInstantActions = true;
            else duration += action.duration;
        }
    }
    /// <summary>
    /// With instant children, the sequence counts as finished only when every child reports done.
    /// Otherwise it finishes once the elapsed interval reaches the summed duration.
    /// </summary>
    public override bool isDone {
      get {
        if(hasInstantActions)
        {
          foreach(Action t in actions)
          {
            if(!t.isDone) return false;
          }
          return true;
        }
        else
          return interval >= duration;
      }
    }
    /// <summary>
    /// Builds a sequence from the given actions and starts it on the target in one call.
    /// </summary>
    public static void Perform ( GameObject target, params FiniteTimeAction[] list )
    {
        var action = new Sequence ( list );
        action.Start (target);
    }
    /// <summary>
    /// Null actions are ignored. A zero-duration action marks the sequence as having instant
    /// actions instead of adding time.
    /// </summary>
    public void AddAction(FiniteTimeAction action) {
        if (action != null) {
            actions.Add(action);
            if (action.duration == 0) hasInstantActions = true;
            else duration += action.duration;
        }
    }
    #region implemented abstract members of Action

    public override void OnEnter (GameObject newTarget)
    {
        base.OnEnter (newTarget);

        currentIndex = 0;
        (actions[currentIndex] as FiniteTimeAction).OnEnter(target);
    }
    public override void Step (float dt)
    {
        base.Step(dt);
        // After the last child has finished, further steps only advance the sequence's own clock.
        if(currentIndex >= actions.Count) return;
        FiniteTimeAction action = actions[currentIndex] as FiniteTimeAction;
        // Records the child's interval before stepping, so the time it consumes in this call can
        // be measured.
        float prev = action.interval;
        action.Step (dt);
        while (action.isDone) {
            // Example: if a 1 s child rises from 0.9 to 1.0 on a 0.3 s step, 0.2 s is left for the
            // next child.
            dt -= (action.interval - prev);
            action.OnExit();

            currentIndex++;
            if(currentIndex >= actions.Count) break;

            action = (actions[currentIndex] as FiniteTimeAction);
            action.OnEnter(target);

            prev = action.interval;
            // The next child is stepped even with no time left, so a zero-duration child can
            // finish within the same call.
            action.Step(dt);
        }
    }
    public override void OnExit ()
    {
        base.OnExit ();
        // Children already finished were exited during Step and are skipped here.
        foreach(FiniteTimeAction action in actions) {
            if(!action.isDone)
                action.OnExit();
        }
    }
    #endregion


  }
}
