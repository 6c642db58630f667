/*
 * Keeps every running Action in one persistent manager object and steps them all once per frame.
 * ActionsStore holds the actions in parallel arrays, along with the target each had at
 * registration and its key. ActionManager wraps the store. While a frame's update runs, it queues
 * additions and removals in lists that are applied after the loop, so the arrays never change
 * under the iteration. Static entry points let actions register and unregister themselves, abort
 * all actions on a target, and pause or resume actions by the components on their targets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UnityHelpers
{
    /// <summary>
    /// Unordered store in which slots 0 to _numActions - 1 are live. The three arrays are kept in
    /// step by index, so any change must touch all three.
    /// </summary>
    internal class ActionsStore
    {
        private const int INIT_ACTIONS_COUNT = 100;
        private const int ACTIONS_COUNT_INCREASE = 20;

        private int _numActions;
        private int _index;
        private GameObject _currTarget;
        private Action _currAction;

        private Action[] _actions = new Action[INIT_ACTIONS_COUNT];
        private GameObject[] _actionTargets = new GameObject[INIT_ACTIONS_COUNT];
        private int[] _actionKeys = new int[INIT_ACTIONS_COUNT];

        private int _arrayLengths = INIT_ACTIONS_COUNT;

        public ActionsStore()
        {
        }

        /// <summary>
        /// The target is captured at registration. Later changes to action.target, including OnExit
        /// setting it to null, do not change what target lookups and pausing match.
        /// </summary>
        public void AddAction(Action action)
        {
            int numActions = _numActions;
            // When the arrays are full, capacity grows by 20. For example, the 101st action raises
            // capacity from 100 to 120.
            if (numActions >= _arrayLengths)
            {
                ResizeArrays();
            }
            _actions[numActions] = action;
            _actionTargets[numActions] = action.target;
            _actionKeys[numActions] = action.uniqueKey;
            _numActions = numActions + 1;
        }

        /// <summary>
        /// Swap-removal: the last live entry moves into the freed slot, so order is not kept. The
        /// method returns false when no live entry has the key, so removing the same action twice
        /// does no harm.
        /// </summary>
        public bool RemoveAction(Action action)
        {
            _index = GetActionIndex(action.uniqueKey);
            if (_index < 0) return false;
            int numActions = _numActions - 1;
            _numActions = numActions;
            _actions[_index] = _actions[numActions];
            _actions[numActions] = null;
            _actionTargets[_index] = _actionTargets[numActions];
            _actionTargets[numActions] = null;
            _actionKeys[_index] = _actionKeys[numActions];
            // -1 marks a cleared key slot, since live keys start at 1.
            _actionKeys[numActions] = -1;
            return true;
        }

        public Action GetAction(int actionKey)
        {
            _index = GetActionIndex(actionKey);
            return _index >= 0 ? _actions[_index] : null;
        }

        /// <summary>
        /// Appends to the list rather than replacing it, so the caller clears it first. Matching
        /// uses Unity's equality, so a null target also matches entries whose stored target has
        /// been destroyed.
        /// </summary>
        public void GetActionsWithTarget(GameObject target, ref List<Action> actionsContainer)
        {
            for (int i = 0; i < _numActions; ++i)
            {
                if (_actionTargets[i] == target)
                {
                    actionsContainer.Add(_actions[i]);
                }
            }
        }

        public void SetPauseForComponent<T>(bool value) where T : Component
        {
            for (int i = 0; i < _numActions; ++i)
            {
                _currTarget = _actionTargets[i];
                // Entries with no target or a destroyed one are skipped.
                if (_currTarget != null && _currTarget.GetComponent<T>() != null)
                {
                    _actions[i].pause = value;
                }
            }
        }

        public bool ContainsActionWithKey(int key)
        {
            return GetActionIndex(key) >= 0 ? true : false;
        }

        /// <summary>
        /// Paused or aborted actions are not stepped, but isDone is still checked, so an action
        /// that already reports done is ended even while paused. Abort calls back into the manager,
        /// which during an update only queues the removal, so the indices this loop walks stay
        /// intact.
        /// </summary>
        public void UpdateAllActions(float deltaTime)
        {
            for (int i = 0; i < _numActions; ++i)
            {
                _currAction = _actions[i];
                if (!_currAction.pause && !_currAction.aborted)
                {
                    _currAction.Step(deltaTime);
                }

                if (_currAction.isDone)
                {
                    _currAction.Abort();
                }
            }
        }

        /// <summary>
        /// Linear scan over the live entries that returns -1 when the key is absent.
        /// </summary>
        private int GetActionIndex(int actionKey)
        {
            for (int i = 0; i < _numActions; ++i)
            {
                if (_actionKeys[i] == actionKey)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Array.Resize copies the existing entries into the larger arrays, so live indices stay
        /// valid.
        /// </summary>
        private void ResizeArrays()
        {
            DDebug.LogError("ActionManager array sizes are to small - runtime increasing triggered. Think of setting greater initial size.",
                LogTags.defaultTag);

            _arrayLengths += ACTIONS_COUNT_INCREASE;
            Array.Resize(ref _actions, _arrayLengths);
            Array.Resize(ref _actionTargets, _arrayLengths);
            Array.Resize(ref _actionKeys, _arrayLengths);
        }
    }

    /// <summary>
    /// Singleton host for the store. Only the first instance survives, and it persists across scene
    /// loads.
    /// </summary>
    public class ActionManager : MonoSingleton<ActionManager>
    {
        private static int instanceCount = 0;

        /// <summary>
        /// True only while UpdateAllActions runs. AddAction, RemoveAction and Abort check it to
        /// defer changes to the store.
        /// </summary>
        private bool isUnderUpdate = false;
        private int _index;
        /// <summary>
        /// _count and _currAction are scratch values reused by Abort.
        /// </summary>
        private int _count;
        private Action _currAction;

        private List<Action> actionsToAdd = new List<Action>();
        private List<Action> actionsToRemove = new List<Action>();
        /// <summary>
        /// Reused buffer holding one target's actions, cleared at the start of each Abort call.
        /// </summary>
        private List<Action> _actionsWithConcreteTarget = new List<Action>();

        private ActionsStore _actionsStore = new ActionsStore();

        protected override void Awake()
        {
            instanceCount++;
            // A later manager destroys its own GameObject, leaving the first one in charge.
            if (instanceCount > 1)
            {
                Destroy(gameObject);
                return;
            }

            // Keeps the manager and its registered actions alive across scene loads.
            DontDestroyOnLoad(gameObject);
            base.Awake();
        }

        public override void OnDestroy()
        {
            // Each Awake counted one, so a manager made after this one is gone drives the actions.
            instanceCount--;
            base.OnDestroy();
        }

        void Update()
        {
            isUnderUpdate = true;

            // Actions started during this call are only queued, so they are first stepped on the
            // next frame.
            _actionsStore.UpdateAllActions(Time.deltaTime);

            isUnderUpdate = false;

            // Additions are applied before removals, so an action added and removed in the same
            // frame is not left registered.
            if (actionsToAdd.Count > 0)
            {
                for (int i = 0; i < actionsToAdd.Count; i++)
                {
                    _actionsStore.AddAction(actionsToAdd[i]);
                }
                actionsToAdd.Clear();
            }

            if (actionsToRemove.Count > 0)
            {
                for (int i = 0; i < actionsToRemove.Count; i++)
                {
                    _actionsStore.RemoveAction(actionsToRemove[i]);
                }
                actionsToRemove.Clear();
            }
        }

        /// <summary>
        /// During an update the action waits in actionsToAdd until the loop ends.
        /// </summary>
        private void AddAction(Action action)
        {
            if (isUnderUpdate)
            {
                actionsToAdd.Add(action);
            }
            else
            {
                _actionsStore.AddAction(action);
            }
        }

        /// <summary>
        /// The return value reports whether the store held the action, and Action.Abort uses it to
        /// decide whether to raise onAbort. During an update the removal is queued and the answer
        /// comes from the store as it stands, so an action still waiting in actionsToAdd yields
        /// false.
        /// </summary>
        private bool RemoveAction(Action action)
        {
            if (isUnderUpdate)
            {
                actionsToRemove.Add(action);
                return _actionsStore.ContainsActionWithKey(action.uniqueKey);
            }
            else
            {
                return _actionsStore.RemoveAction(action);
            }
        }

        /// <summary>
        /// Ends every action registered with the target by calling OnExit only. The aborted flag is
        /// not set and onAbort is not raised.
        /// </summary>
        private void Abort(GameObject target)
        {
            _actionsWithConcreteTarget.Clear();
            _actionsStore.GetActionsWithTarget(target, ref _actionsWithConcreteTarget);
            _count = _actionsWithConcreteTarget.Count;

            if (isUnderUpdate)
            {
                for (int i = 0; i < _count; i++)
                {
                    // During an update, the actions have exited at once but are only unregistered
                    // after the loop.
                    _currAction = _actionsWithConcreteTarget[i];
                    _currAction.OnExit();
                    actionsToRemove.Add(_currAction);
                }
            }
            else
            {
                // Outside an update, every OnExit call runs before any removal.
                for (int i = 0; i < _count; i++)
                {
                    _actionsWithConcreteTarget[i].OnExit();
                }
                for (int i = 0; i < _count; i++)
                {
                    _actionsStore.RemoveAction(_actionsWithConcreteTarget[i]);
                }
            }
        }

        /// <summary>
        /// Registration goes through instance. The other static entry points go through self and do
        /// nothing when it is null.
        /// </summary>
        public static void addAction(Action action)
        {
            MonoSingleton<ActionManager>.instance.AddAction(action);
        }

        public static bool removeAction(Action action)
        {
            // With no manager, nothing is removed and false is returned.
            return MonoSingleton<ActionManager>.self != null ? MonoSingleton<ActionManager>.self.RemoveAction(action) : false;
        }

        public static void AbortTarget(GameObject target)
        {
            // A null target is logged but still processed. It then matches entries registered
            // without a target or whose target has been destroyed.
            if (target == null)
            {
                DDebug.LogError("Aborting target null - are you sure?", LogTags.defaultTag);
            }

            if (MonoSingleton<ActionManager>.self != null)
            {
                MonoSingleton<ActionManager>.self.Abort(target);
            }
        }

        /// <summary>
        /// Pauses each registered action whose stored target carries a component of type T.
        /// Resume&lt;T&gt; clears the flag for the same set.
        /// </summary>
        public static void Pause<T>() where T : Component
        {
            if (MonoSingleton<ActionManager>.self != null)
            {
                MonoSingleton<ActionManager>.self.PauseComponent<T>();
            }
        }

        public static void Resume<T>() where T : Component
        {
            if (MonoSingleton<ActionManager>.self != null)
            {
                MonoSingleton<ActionManager>.self.ResumeComponent<T>();
            }
        }

        /// <summary>
        /// The multi-type overloads pause for each type in turn. An action whose target matches
        /// several types is simply paused again.
        /// </summary>
        public static void PauseTypes<T1, T2, T3>() where T1 : Component where T2 : Component where T3 : Component
        {
            if (MonoSingleton<ActionManager>.self != null)
            {
                MonoSingleton<ActionManager>.self.PauseComponent<T1>();
                MonoSingleton<ActionManager>.self.PauseComponent<T2>();
                MonoSingleton<ActionManager>.self.PauseComponent<T3>();
            }
        }

        public static void PauseTypes<T1, T2, T3, T4>()
            where T1 : Component
            where T2 : Component
            where T3 : Component
            where T4 : Component
        {
            if (MonoSingleton<ActionManager>.self != null)
            {
                MonoSingleton<ActionManager>.self.PauseComponent<T1>();
                MonoSingleton<ActionManager>.self.PauseComponent<T2>();
                MonoSingleton<ActionManager>.self.PauseComponent<T3>();
                MonoSingleton<ActionManager>.self.PauseComponent<T4>();
            }
        }

        public static void PauseTypes<T1, T2, T3, T4, T5>()
            where T1 : Component
            where T2 : Component
            where T3 : Component
            where T4 : Component
            where T5 : Component
        {
            if (MonoSingleton<ActionManager>.self != null)
            {
                MonoSingleton<ActionManager>.self.PauseComponent<T1>();
                MonoSingleton<ActionManager>.self.PauseComponent<T2>();
                MonoSingleton<ActionManager>.self.PauseComponent<T3>();
                MonoSingleton<ActionManager>.self.PauseComponent<T4>();
                MonoSingleton<ActionManager>.self.PauseComponent<T5>();
            }
        }

        /// <summary>
        /// These overloads clear the pause flag type by type. Any matching type resumes an action,
        /// even if another type paused it.
        /// </summary>
        public static void ResumeTypes<T1, T2, T3>() where T1 : Component where T2 : Component where T3 : Component
        {
            if (MonoSingleton<ActionManager>.self != null)
            {
                MonoSingleton<ActionManager>.self.ResumeComponent<T1>();
                MonoSingleton<ActionManager>.self.ResumeComponent<T2>();
                MonoSingleton<ActionManager>.self.ResumeComponent<T3>();
            }
        }

        public static void ResumeTypes<T1, T2, T3, T4>()
            where T1 : Component
            where T2 : Component
            where T3 : Component
            where T4 : Component
        {
            if (MonoSingleton<ActionManager>.self != null)
            {
                MonoSingleton<ActionManager>.self.ResumeComponent<T1>();
                MonoSingleton<ActionManager>.self.ResumeComponent<T2>();
                MonoSingleton<ActionManager>.self.ResumeComponent<T3>();
                MonoSingleton<ActionManager>.self.ResumeComponent<T4>();
            }
        }

        public static void ResumeTypes<T1, T2, T3, T4, T5>()
            where T1 : Component
            where T2 : Component
            where T3 : Component
            where T4 : Component
            where T5 : Component
        {
            if (MonoSingleton<ActionManager>.self != null)
            {
                MonoSingleton<ActionManager>.self.ResumeComponent<T1>();
                MonoSingleton<ActionManager>.self.ResumeComponent<T2>();
                MonoSingleton<ActionManager>.self.ResumeComponent<T3>();
                MonoSingleton<ActionManager>.self.ResumeComponent<T4>();
                MonoSingleton<ActionManager>.self.ResumeComponent<T5>();
            }
        }

        public static void PauseTypes<T1, T2>() where T1 : Component where T2 : Component
        {
            if (MonoSingleton<ActionManager>.self != null)
            {
                MonoSingleton<ActionManager>.self.PauseComponent<T1>();
                MonoSingleton<ActionManager>.self.PauseComponent<T2>();
            }
        }

        public static void ResumeTypes<T1, T2>() where T1 : Component where T2 : Component
        {
            if (MonoSingleton<ActionManager>.self != null)
            {
                MonoSingleton<ActionManager>.self.ResumeComponent<T1>();
                MonoSingleton<ActionManager>.self.ResumeComponent<T2>();
            }
        }

        /// <summary>
        /// Pause state lives on each Action as one flag, so there is no count of how many types
        /// paused it.
        /// </summary>
        private void PauseComponent<T>() where T : Component
        {
            _actionsStore.SetPauseForComponent<T>(true);
        }

        private void ResumeComponent<T>() where T : Component
        {
            _actionsStore.SetPauseForComponent<T>(false);
        }
    }

}
