using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEditor.Animations;
using UnityEngine;

namespace GameHost
{
    /// <summary>
    /// What Unity's scene and asset loader does for the builders: makes objects, fills their
    /// serialized fields (as the deserializer would, private ones included) and wakes them up.
    /// </summary>
    public static class Unity
    {
        private const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>Sets a (serialized) field by name, private ones and base classes' included.</summary>
        public static T Set<T>(T obj, string field, object value)
        {
            FieldInfo f = FindField(obj.GetType(), field);
            if (f == null) throw new MissingFieldException(obj.GetType().Name, field);
            f.SetValue(obj, value);
            return obj;
        }

        public static object Get(object obj, string field)
        {
            FieldInfo f = FindField(obj.GetType(), field);
            if (f == null) throw new MissingFieldException(obj.GetType().Name, field);
            return f.GetValue(obj);
        }

        private static FieldInfo FindField(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, All);
                if (f != null) return f;
            }
            return null;
        }

        private static IEnumerable<FieldInfo> SerializedFields(Type t)
        {
            for (; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(All))
                {
                    if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) yield return f;
                }
        }

        private static bool IsSerializableClass(Type t)
        {
            return !t.IsAbstract && !t.IsInterface && !t.IsArray && t.IsClass && t != typeof(string)
                && !typeof(UnityEngine.Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
                && t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType
                && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        }

        /// <summary>
        /// As Unity's deserializer: a serialized string, array, List or [Serializable] class field is
        /// never null after loading (empty values), object references stay as set.
        /// </summary>
        public static T Fill<T>(T obj) { Fill(obj, 0); return obj; }

        private static void Fill(object obj, int depth)
        {
            if (obj == null || depth > 7) return;
            foreach (FieldInfo f in SerializedFields(obj.GetType()))
            {
                Type t = f.FieldType;
                object v = f.GetValue(obj);
                if (v != null)
                {
                    if (IsSerializableClass(t)) Fill(v, depth + 1);
                    continue;
                }
                if (t == typeof(string)) f.SetValue(obj, "");
                else if (t.IsArray && t.GetArrayRank() == 1) f.SetValue(obj, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(obj, Activator.CreateInstance(t));
                else if (IsSerializableClass(t))
                {
                    object n = Activator.CreateInstance(t, true);
                    f.SetValue(obj, n);
                    Fill(n, depth + 1);
                }
            }
        }

        /// <summary>NGUI widgets (and plain objects) that a serialized field may point at: Widgets() makes them.</summary>
        private static readonly Type[] WidgetTypes =
        {
            typeof(GameObject), typeof(Transform), typeof(UIWidget), typeof(UIProgressBar), typeof(UIButton),
            typeof(UIPanel), typeof(UIGrid), typeof(UIToggle), typeof(UIScrollView), typeof(UIInput), typeof(UIText),
        };

        private static bool IsWidget(Type t)
        {
            foreach (Type w in WidgetTypes) if (w.IsAssignableFrom(t) && !t.IsAbstract) return true;
            return false;
        }

        /// <summary>
        /// For every serialized field of the component that points at a widget (label, sprite, bar,
        /// button, panel, plain object...) and is still empty, a child object named after the field
        /// with that widget, as the scene file would hold it. Other references are set by the builders.
        /// </summary>
        public static T Widgets<T>(T c) where T : Component
        {
            foreach (FieldInfo f in SerializedFields(c.GetType()))
            {
                if (!IsWidget(f.FieldType)) continue;
                if (f.GetValue(c) as UnityEngine.Object != null) continue;
                f.SetValue(c, Widget(f.FieldType, f.Name.TrimStart('_'), c.transform));
            }
            return c;
        }

        /// <summary>A child object with one widget of the given type (GameObject and Transform give the object itself).</summary>
        public static object Widget(Type t, string name, Transform parent)
        {
            GameObject go = Obj(name, parent);
            if (t == typeof(GameObject)) return go;
            if (t == typeof(Transform)) return go.transform;
            if (t == typeof(UIText) || t == typeof(UIButton)) go.AddComponent<UILabel>();
            return Fill(go.AddComponent(t));
        }

        /// <summary>A new object under parent (or a root of the scene being loaded).</summary>
        public static GameObject Obj(string name, Transform parent = null, params Type[] components)
        {
            GameObject go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (Type t in components) Fill(go.AddComponent(t));
            return go;
        }

        /// <summary>A root object, inactive while the builder fills it (Unity wakes a scene's objects once they are loaded).</summary>
        public static GameObject Root(string name, params Type[] components)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            foreach (Type t in components) Fill(go.AddComponent(t));
            return go;
        }

        public static T Add<T>(GameObject go) where T : Component { return Fill(go.AddComponent<T>()); }

        public static T Label<T>(T label, string text) where T : UILabel { label.text = text; return label; }

        public static UILabel Label(string name, Transform parent, string text)
        {
            UILabel l = Add<UILabel>(Obj(name, parent));
            l.text = text;
            return l;
        }

        /// <summary>A label whose text UUIExtendedLocalize takes from the translations.</summary>
        public static UILabel Localized(string name, Transform parent, string key)
        {
            UILabel label = Label(name, parent, key);
            Add<UUIExtendedLocalize>(label.gameObject).key = key;
            return label;
        }

        /// <summary>
        /// A data asset as the asset loader hands it over: fields filled by init, then OnEnable
        /// (which Unity calls after deserializing a ScriptableObject), registered under path.
        /// </summary>
        public static T Asset<T>(string path, Action<T> init = null) where T : ScriptableObject
        {
            T so = ScriptableObject.CreateInstance<T>();
            so.name = path.Substring(path.LastIndexOf('/') + 1);
            Fill(so);
            if (init != null) init(so);
            MethodInfo onEnable = FindMethod(typeof(T), "OnEnable");
            if (onEnable != null) onEnable.Invoke(so, null);
            if (path.Length > 0) EngineLoop.RegisterAsset(path, so);
            return so;
        }

        private static MethodInfo FindMethod(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, All, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }

        /// <summary>Wakes the built roots, as Unity does once the scene is loaded.</summary>
        public static void Activate(params GameObject[] roots)
        {
            foreach (GameObject go in roots) go.SetActive(true);
        }

        /// <summary>An animator controller asset on the animator: one layer, the bool and trigger parameters (names split by spaces).</summary>
        public static AnimatorController Controller(Animator animator, string bools, string triggers)
        {
            AnimatorController c = new AnimatorController();
            c.AddLayer("Base Layer");
            foreach (string b in bools.Split(' ', StringSplitOptions.RemoveEmptyEntries)) c.AddParameter(b, AnimatorControllerParameterType.Bool);
            foreach (string t in triggers.Split(' ', StringSplitOptions.RemoveEmptyEntries)) c.AddParameter(t, AnimatorControllerParameterType.Trigger);
            animator.runtimeAnimatorController = c;
            return c;
        }

        /// <summary>A state (the first one is the default); with a length, its clip lasts that long and sends the events (time, function name).</summary>
        public static AnimatorState State(AnimatorController c, string name, float length = 0f, params (float, string)[] events)
        {
            AnimatorState s = c.layers[0].stateMachine.AddState(name);
            if (length <= 0f) return s;
            AnimationClip clip = new AnimationClip { name = name };
            clip.SetCurve("", typeof(Transform), "localScale.x", AnimationCurve.Linear(0f, 1f, length, 1f));
            foreach ((float time, string function) in events) clip.AddEvent(new AnimationEvent { time = time, functionName = function });
            s.motion = clip;
            return s;
        }

        /// <summary>A transition on all the conditions ("P": P set, "!P": P not set); with none, at the end of the state.</summary>
        public static void Go(AnimatorState from, AnimatorState to, params string[] conditions)
        {
            AnimatorStateTransition t = from.AddTransition(to);
            t.hasExitTime = conditions.Length == 0;
            t.exitTime = 1f;
            foreach (string p in conditions)
                t.AddCondition(p[0] == '!' ? AnimatorConditionMode.IfNot : AnimatorConditionMode.If, 0f, p.TrimStart('!'));
        }
    }
}
