/*
 * Runs several finite-time actions at once on the same target. The duration is the longest child
 * duration. Each Step advances every child that has not finished, and OnExit exits those still
 * unfinished.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityHelpers;

namespace UnityHelpers {
  public class Simultaneity : ActionInterval  {

    private ArrayList actions;

    public Simultaneity (ArrayList array) : base(0)
    {
        actions = array;
        foreach(FiniteTimeAction action in actions) {
            // Example: children of 1 s and 3 s give a duration of 3 s.
            duration = Mathf.Max (duration, action.duration);
        }
    }
    public Simultaneity (params FiniteTimeAction[] list) : base(0)
    {
        actions = new ArrayList(list);
        foreach(FiniteTimeAction action in actions) {
            duration = Mathf.Max (duration, action.duration);
        }
    }
    #region implemented abstract members of Action

    public override void OnEnter (GameObject newTarget)
    {
        base.OnEnter (newTarget);

        // Every child is entered together, so each records its start state from the same moment.
        foreach (FiniteTimeAction action in actions)
            action.OnEnter(newTarget);
    }
    public override void Step (float dt)
    {
        base.Step(dt);
        foreach(FiniteTimeAction action in actions) {
            // Children that have finished are not stepped again while the longer ones continue.
            if(!action.isDone)
                action.Step(dt);
        }
    }
    public override void OnExit ()
    {
        base.OnExit ();
        // Finished children are left alone. Only those still running when the group exits receive
        // OnExit.
        foreach(FiniteTimeAction action in actions) {
            if(!action.isDone)
                action.OnExit();
        }
    }
    #endregion


  }
}
