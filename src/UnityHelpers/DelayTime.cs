/*
 * Does nothing except let its duration elapse, which makes it a timed gap.
 */
using UnityEngine;
using UnityEngine.Events;

namespace UnityHelpers
{
    public class DelayTime : ActionInterval
    {
        public DelayTime(float _duration)
            : base(_duration)
        {
        }
    }
}
