/*
 * Instant action that invokes a delegate on its first step and then reports done. The manager ends
 * it in the same frame without raising onAbort.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace UnityHelpers
{
    public class Call : ActionInstant
    {
        public delegate void Delegate();

        private Delegate _callback;
        private bool _isDone = false;

        public Call(Delegate callback)
        {
            _callback = callback;
        }

        public override bool isDone
        {
            get
            {
                return _isDone;
            }
        }

        public override void Update(float timeRate)
        {
            // A null callback is allowed, and the action still completes.
            if (_callback != null)
            {
                _callback();
            }
            _isDone = true;
        }
    }

}
