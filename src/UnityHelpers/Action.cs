/*
 * Base type for timed effects run by ActionManager. Start hands the target to OnEnter and then
 * registers the action. The manager calls Step each frame, and Abort clears the target and
 * unregisters the action. Each instance takes a key from a shared counter, and the manager finds
 * actions by that key. If an action started with a target and that target later compares equal to
 * null, CheckIntegrity skips one step and, on the second failure, removes the action without
 * raising onAbort.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace UnityHelpers
{
    public abstract class Action
    {
        public delegate void OnAbortDelegate();

        private static int currentKey = 0;
        /// <summary>
        /// Counts failed integrity checks and is never reset.
        /// </summary>
        private int integrytyCounter;



        public bool aborted;
        public OnAbortDelegate onAbort;


        public Action()
        {
            startedWithTarget = false;
            // Keys count up from 1 across all instances.
            uniqueKey = currentKey = currentKey + 1;
        }

        public GameObject target
        {
            get;
            set;
        }

        /// <summary>
        /// Set only when Start gets a non-null target. Actions started without one skip the
        /// integrity check.
        /// </summary>
        private bool startedWithTarget { get; set; }

        public virtual bool isDone
        {
            get
            {
                return true;
            }
        }

        public bool pause { get; set; }
        public int uniqueKey { get; private set; }

        public void Start(GameObject newTarget = null)
        {
            // OnEnter runs before registration, so the manager records the target that OnEnter
            // set.
            if (newTarget != null) startedWithTarget = true;
            OnEnter(newTarget);
            ActionManager.addAction(this);
        }

        public virtual void Abort()
        {
            aborted = true;
            OnExit();
            bool actionRemoved = ActionManager.removeAction(this);
            // onAbort fires only if the manager still held the action and it had not finished. The
            // manager also ends finished actions through Abort, but that path never raises
            // onAbort. The callback is cleared so it runs once.
            if (actionRemoved && onAbort != null && !isDone)
            {
                onAbort();
                onAbort = null;
            }
        }

        public void Step()
        {
            Step(Time.deltaTime);
        }

        public abstract void Step(float dt);

        public virtual void OnEnter(GameObject newTarget)
        {
            target = newTarget;
        }

        public virtual void OnExit()
        {
            target = null;
        }

        protected bool CheckIntegrity()
        {
            // A destroyed target compares equal to null under Unity's equality.
            if (startedWithTarget && target == null)
            {
                integrytyCounter++;
                // The first failure only skips the step, and the second one removes the action.
                if (integrytyCounter > 1)
                {
                    aborted = true;
                    OnExit();
                    ActionManager.removeAction(this);
                    onAbort = null;
                }

                return false;
            }

            return true;
        }
    }

}
