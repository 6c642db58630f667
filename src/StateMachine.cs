using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Basic small state machine implementation.
/// </summary>
public sealed class StateMachine
{
    /// <summary>
    /// Parameterless callback shared by machines, states and transitions.
    /// </summary>
    public delegate void Delegate();

    bool active;

    State current;

    public Delegate onEnter;
    public Delegate onExit;
    public Delegate onUpdate;

    /// <summary>
    /// The first state added is the entry state.
    /// </summary>
    List<State> states = new List<State>(2);

    /// <summary>
    /// Adds new state.
    /// </summary>
    /// <param name="state">State that will be added.</param>
    public void Add(State state)
    {
        states.Add(state);
        state.parent = this;
    }

    /// <summary>
    /// Enters the state.
    /// </summary>
    public void Enter()
    {
        if (!active)
        {
            if (onEnter != null)
            {
                onEnter();
            }
            
            active = true;

            // Throws if no state has been added.
            states[0].Enter();
        }
    }

    /// <summary>
    /// Exits the state.
    /// </summary>
    public void Exit()
    {
        if (active)
        {
            active = false;
            if (current != null)
            {
                current.Exit();
            }
            else
            {
                DDebug.LogError("NO curent state", LogTags.defaultTag);
            }
            
            if (onExit != null)
            {
                onExit();
            }
        }
    }

    /// <summary>
    /// Updates this state machine and current state.
    /// </summary>
    public void Update()
    {
        if (active)
        {
            if (onUpdate != null)
            {
                onUpdate();
            }

            // Throws if the current state exited without a new one entering.
            current.Update();
        }
    }

    /// <summary>
    /// Sets current state.
    /// </summary>
    /// <param name="state">Current state.</param>
    public void StateDidEnter(State state)
    {
        current = state;
    }

    /// <summary>
    /// Clears current state.
    /// </summary>
    public void StateWillExit(State state)
    {
        // Clears the current state whatever state is passed.
        current = null;
    }
}
