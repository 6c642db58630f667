// Stand-in for the Unity engine (UnityEngine): Motion, AnimationClip (length from its curves, events kept) and AnimationEvent.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public AnimationEvent() { }

        public string functionName { get; set; } = "";
        public float time { get; set; }
        public string stringParameter { get; set; } = "";
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
    }

    public class Motion : Object { }

    public sealed class AnimationClip : Motion
    {
        readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();
        readonly List<KeyValuePair<string, AnimationCurve>> m_Curves = new List<KeyValuePair<string, AnimationCurve>>();

        public AnimationClip() { name = ""; }

        public bool legacy { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool empty { get { return m_Curves.Count == 0; } }

        // Length is the time of the last key of the clip's curves, as in Unity.
        public float length
        {
            get
            {
                float len = 0f;
                foreach (KeyValuePair<string, AnimationCurve> p in m_Curves)
                {
                    AnimationCurve c = p.Value;
                    if (c != null && c.length > 0) len = Math.Max(len, c[c.length - 1].time);
                }
                return len;
            }
        }

        public AnimationEvent[] events
        {
            get { return m_Events.ToArray(); }
            set
            {
                m_Events.Clear();
                if (value != null) m_Events.AddRange(value);
                m_Events.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public void AddEvent(AnimationEvent evt)
        {
            if (evt == null) throw new ArgumentNullException("evt");
            m_Events.Add(evt);
            m_Events.Sort((a, b) => a.time.CompareTo(b.time));
        }

        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            // Curves are keyed by path, the type's short Name and the property, so two types of
            // the same name in different namespaces share one slot here, where Unity's binding
            // tells them apart by the type itself.
            string key = relativePath + "|" + (type != null ? type.Name : "") + "|" + propertyName;
            m_Curves.RemoveAll(p => p.Key == key);
            if (curve != null) m_Curves.Add(new KeyValuePair<string, AnimationCurve>(key, curve));
        }

        // Nothing animatable is driven here: sampling leaves the target as it is.
        public void SampleAnimation(GameObject go, float time) { }
    }
}
