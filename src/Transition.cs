/// <summary>
/// Links two State objects: the constructor registers the transition on its source state, which
/// then calls Enter, Update and Exit on it. While entered, a non-empty event name is registered
/// with EvtBase so that raising that event calls Perform; Exit unregisters it. Perform acts only
/// while active: it exits the source state, runs onTransition, then enters the target state, in
/// that order. Because State.Exit exits every transition, this one is inactive again before the
/// target is entered. Each optional callback is skipped when null.
/// </summary>
public class Transition
{        
    State from;
    State to;

    bool active;

    public StateMachine.Delegate onEnter;
    public StateMachine.Delegate onExit;
    public StateMachine.Delegate onUpdate;
    public StateMachine.Delegate onTransition;

    public string performEventName;
    public string debugTransitionLog;

    public Transition(State _from, State _to, string _performEventName = null, string _debugTransitionLog = null)
    {
        from = _from;
        to = _to;
        performEventName = _performEventName;
        debugTransitionLog = _debugTransitionLog;

        from.Add(this);
    }

    public void Perform()
    {
        if (active)
        {
            from.Exit();
            OnTransition();
            to.Enter();
        }
    }

    public void Update()
    {
        if (active)
        {
            OnUpdate();
        }
    }

    public void Enter()
    {
        if (active == false)
        {
            active = true;
            if (string.IsNullOrEmpty(performEventName) == false)
            {
                EvtBase<EvtDelegate>.Register(performEventName, Perform);
            }
			OnEnter();
        }
    }

    public void Exit()
    {
        if (active)
        {
            active = false;
            OnExit();

            if (string.IsNullOrEmpty(performEventName) == false)
            {
                EvtBase<EvtDelegate>.Unregister(performEventName, Perform);
            }
        }
    }

    protected virtual void OnEnter()
    {
        if (onEnter != null)
        {
            onEnter();
        }
    }

    protected virtual void OnExit()
    {
        if (onExit != null)
        {
            onExit();
        }
    }

    protected virtual void OnUpdate()
    {
        if (onUpdate != null)
        {
            onUpdate();
        }
    }

    protected virtual void OnTransition()
    {
        if (onTransition != null)
        {
            onTransition();
        }
    }
}
