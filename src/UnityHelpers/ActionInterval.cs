/*
 * Action that spreads its effect over duration seconds. Step turns elapsed time into a rate from 0
 * to 1 and passes it to Update, which records progress as interval. The action is done once
 * interval reaches duration, so a zero duration reports done at once.
 */
using UnityEngine;
using UnityEngine.Events;

namespace UnityHelpers
{
    public abstract class ActionInterval : FiniteTimeAction
    {
        public ActionInterval(float _duration)
            : base(_duration)
        {
            interval = 0;
        }

        public override float interval
        {
            get;
            protected set;
        }

        public override bool isDone
        {
            get
            {
                return interval >= duration;
            }
        }

        public override void OnEnter(GameObject newTarget)
        {
            base.OnEnter(newTarget);
            interval = 0;
        }

        public virtual void Update(float timeRate)
        {
            interval = duration * timeRate;
        }

        public override void Step(float dt)
        {
            if (!CheckIntegrity())
            {
                return;
            }

            // The pause check here covers direct Step calls as well as those from the manager.
            if (pause)
            {
                return;
            }

            // Example: duration 2, interval 0.5 and dt 0.1 give 0.6 / 2 = 0.3, and Update(0.3)
            // sets interval to 0.6. A duration of 0 divides by float.Epsilon, so the rate is
            // clamped to 1 on the first step.
            float interval_ = (interval + dt) / Mathf.Max(duration, float.Epsilon);
            float timeRate = Mathf.Min(interval_, 1);
            Update(timeRate);
        }

        /// <summary>
        /// Walks the object and all its descendants depth first, calling MarkAsChanged on each
        /// UIWidget it finds.
        /// </summary>
        public static void MarkAsChangedRecursive(GameObject obj)
        {
            UIWidget widget = obj.GetComponent<UIWidget>();
            if (widget != null)
            {
                widget.MarkAsChanged();
            }
            foreach (Transform child in obj.transform)
            {
                MarkAsChangedRecursive(child.gameObject);
            }
        }
    }

}
