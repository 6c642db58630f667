/*
 * Has no effect of its own and only lets its duration elapse.
 */
using UnityEngine;
using UnityEngine.Events;

namespace UnityHelpers
{
    public class Wait : ActionInterval
    {
        public Wait(float _duration)
            : base(_duration)
        {
        }
    }

}
