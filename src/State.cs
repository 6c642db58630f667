using System.Collections.Generic;

/// <summary>
/// One state of a StateMachine; while active, its transitions listen for their events and can move
/// the machine to another state.
/// </summary>
public class State 
{
    bool active;

    public StateMachine parent;

    public StateMachine.Delegate onEnter;
    public StateMachine.Delegate onExit;
    public StateMachine.Delegate onUpdate;

    List<Transition> transitions = new List<Transition>(1);

    public State()
    {
    }

    /// <summary>
    /// Initializes state added it to a specified machine.
    /// </summary>
    /// <param name="machine">Machine that will control this state.</param>
    public State(StateMachine machine)
    {
        machine.Add(this);
    }

    /// <summary>
    /// Adds new transition.
    /// </summary>
    /// <param name="transition">Tansition which should be added to this state.</param>
    public void Add(Transition transition)
    {
        transitions.Add(transition);
    }

    /// <summary>
    /// Updates this state.
    /// </summary>
    public void Update()
    {
        if (active)
        {
            OnUpdate();

            foreach (Transition transition in transitions)
            {
                transition.Update();
                // A transition may perform during its update and exit this state; the remaining
                // transitions are then skipped.
                if (active == false)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Rises enter event.
    /// </summary>
    public void Enter()
    {
        if (active == false)
        {
            active = true;

            // active stays true here, so a later Enter on a state with no machine does nothing.
            if (parent == null)
            {
                DDebug.LogError(GetType() + " state is entering transition, but is not added to machine!", LogTags.defaultTag);
                return;
            }

            parent.StateDidEnter(this);
            OnEnter();

            foreach (Transition transition in transitions)
            {
                // OnEnter or an earlier transition may already have left this state, so later
                // transitions are not armed.
                if (active == false)
                {
                    break;
                }

                transition.Enter();
            }
        }
    }

    /// <summary>
    /// Rises exit event.
    /// </summary>
    public void Exit()
    {
        if (active)
        {
            // Cleared first so a transition firing during exit cannot exit again.
            active = false;

            // Transitions are disarmed before the exit callback so no event can fire during it.
            foreach (Transition transition in transitions)
            {
                transition.Exit();
            }

            OnExit();

            parent.StateWillExit(this);
        }
    }

    /// <summary>
    /// Raised when enter event.
    /// </summary>
    protected virtual void OnEnter()
    {
        if (onEnter != null)
        {
            onEnter();
        }
    }

    /// <summary>
    /// Raised when exit event.
    /// </summary>
    protected virtual void OnExit()
    {
        if (onExit != null)
        {
            onExit();
        }
    }

    /// <summary>
    /// Raised when update event.
    /// </summary>
    protected virtual void OnUpdate()
    {
        if (onUpdate != null)
        {
            onUpdate();
        }
    }
}
