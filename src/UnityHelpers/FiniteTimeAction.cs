/*
 * Adds a settable duration to Action. Here interval reads 0 and ignores writes, and ActionInterval
 * overrides it with real progress.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace UnityHelpers
{
    public abstract class FiniteTimeAction : Action
    {
        public FiniteTimeAction(float _duration)
        {
            duration = _duration;
        }

        public virtual float interval
        {
            get
            {
                return 0;
            }

            protected set
            {
            }
        }

        public float duration { get; set; }
    }

}
