// Stand-in for the Unity editor's animator controller asset (UnityEditor.Animations): layers, states with their clips, bool and trigger parameters, transitions on conditions and exit time, as data the Animator stand-in runs.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Bool = 4, Trigger = 9 }
}

namespace UnityEditor.Animations
{
    public enum AnimatorConditionMode { If = 1, IfNot = 2 }

    public class AnimatorStateTransition
    {
        internal readonly List<KeyValuePair<AnimatorConditionMode, string>> m_Conditions = new List<KeyValuePair<AnimatorConditionMode, string>>();

        public AnimatorState destinationState { get; set; }
        public bool hasExitTime { get; set; }
        public float exitTime { get; set; }

        public void AddCondition(AnimatorConditionMode mode, float threshold, string parameter)
        {
            m_Conditions.Add(new KeyValuePair<AnimatorConditionMode, string>(mode, parameter));
        }
    }

    public class AnimatorState
    {
        internal readonly List<AnimatorStateTransition> m_Transitions = new List<AnimatorStateTransition>();

        public string name { get; set; }
        public Motion motion { get; set; }
        public float speed { get; set; } = 1f;

        public AnimatorStateTransition AddTransition(AnimatorState destinationState)
        {
            AnimatorStateTransition t = new AnimatorStateTransition { destinationState = destinationState };
            m_Transitions.Add(t);
            return t;
        }
    }

    public class AnimatorStateMachine
    {
        public AnimatorState defaultState { get; set; }

        // The first state added becomes the default one, as in the editor.
        public AnimatorState AddState(string name)
        {
            // Only the first state is kept, as defaultState; later states exist only through
            // transitions that point to them, whereas Unity lists every added state in the
            // machine.
            AnimatorState s = new AnimatorState { name = name };
            if (defaultState == null) defaultState = s;
            return s;
        }
    }

    public class AnimatorControllerLayer
    {
        public string name { get; set; }
        public AnimatorStateMachine stateMachine { get; set; }
    }

    public class AnimatorController : RuntimeAnimatorController
    {
        readonly List<AnimatorControllerLayer> m_Layers = new List<AnimatorControllerLayer>();
        internal readonly Dictionary<int, AnimatorControllerParameterType> m_Params = new Dictionary<int, AnimatorControllerParameterType>();

        public AnimatorController() { }

        public AnimatorControllerLayer[] layers { get { return m_Layers.ToArray(); } }

        public void AddLayer(string name)
        {
            m_Layers.Add(new AnimatorControllerLayer { name = name, stateMachine = new AnimatorStateMachine() });
        }

        public void AddParameter(string name, AnimatorControllerParameterType type)
        {
            m_Params[Animator.StringToHash(name)] = type;
        }
    }
}
