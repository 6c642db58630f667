// Stand-in for the Unity engine (UnityEngine): ScriptableObject (data objects, CreateInstance).
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal bool m_Awoken;
        internal bool m_Enabled;

        public ScriptableObject() { }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type)) return null;
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            EngineLoop.OnScriptableObjectCreated(so);
            return so;
        }

        public static ScriptableObject CreateInstance(string className)
        {
            return CreateInstance(EngineLoop.FindTypeByName(className));
        }

        /// <summary>
        /// Empty here. In the Unity editor it marks the object as changed so that it gets saved.
        /// </summary>
        public void SetDirty() { }
    }
}
