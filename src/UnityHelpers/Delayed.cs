/*
 * Runs a delegate after a delay by starting a Sequence of a DelayTime and a Call on the optional
 * target. It returns the started sequence.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace UnityHelpers
{
    public class Delayed
    {
        public Delayed()
        {
        }

        public static Sequence Call(float _duration, Call.Delegate _delegate, GameObject target_ = null)
        {
            Sequence sequence = new Sequence(new DelayTime(_duration), new Call(_delegate));
            sequence.Start(target_);
            return sequence;
        }
    }
}
