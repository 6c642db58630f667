// Stand-in for the Unity engine (UnityEngine): finds and calls script methods by name (lifecycle, messages, Invoke).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class LifecycleCache
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> s_Methods = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();
        private static readonly object s_Lock = new object();

        /// <summary>All instance methods of that name, most derived first, overridden ones listed once.</summary>
        internal static MethodInfo[] Methods(Type type, string name)
        {
            lock (s_Lock)
            {
                Dictionary<string, MethodInfo[]> byName;
                if (!s_Methods.TryGetValue(type, out byName))
                {
                    byName = new Dictionary<string, MethodInfo[]>();
                    s_Methods[type] = byName;
                }
                MethodInfo[] found;
                if (byName.TryGetValue(name, out found)) return found;
                List<MethodInfo> list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(Flags))
                    {
                        if (m.Name != name || m.IsGenericMethodDefinition) continue;
                        MethodInfo baseDef = m.GetBaseDefinition();
                        bool seen = false;
                        foreach (MethodInfo x in list)
                            if (x.GetBaseDefinition() == baseDef && SameParams(x, m)) { seen = true; break; }
                        if (!seen) list.Add(m);
                    }
                }
                found = list.ToArray();
                byName[name] = found;
                return found;
            }
        }

        private static bool SameParams(MethodInfo a, MethodInfo b)
        {
            ParameterInfo[] pa = a.GetParameters(), pb = b.GetParameters();
            if (pa.Length != pb.Length) return false;
            for (int i = 0; i < pa.Length; i++) if (pa[i].ParameterType != pb[i].ParameterType) return false;
            return true;
        }

        internal static bool Has(Type type, string name) { return Methods(type, name).Length > 0; }

        /// <summary>Picks the overload a call with this argument reaches, as SendMessage does.</summary>
        internal static MethodInfo FindMethod(Type type, string name, object arg)
        {
            MethodInfo[] ms = Methods(type, name);
            if (ms.Length == 0) return null;
            if (arg != null)
                foreach (MethodInfo m in ms)
                {
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 1 && ps[0].ParameterType.IsInstanceOfType(arg)) return m;
                }
            foreach (MethodInfo m in ms)
                if (m.GetParameters().Length == 0) return m;
            if (arg == null)
                foreach (MethodInfo m in ms)
                {
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 1) return m;
                }
            foreach (MethodInfo m in ms)
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 1)
                {
                    try { Convert.ChangeType(arg, ps[0].ParameterType); return m; }
                    catch (Exception) { }
                }
            }
            return null;
        }

        internal static object[] ArgsFor(MethodInfo m, object arg)
        {
            ParameterInfo[] ps = m.GetParameters();
            if (ps.Length == 0) return null;
            object v = arg;
            Type pt = ps[0].ParameterType;
            if (v == null)
            {
                if (pt.IsValueType) v = Activator.CreateInstance(pt);
            }
            else if (!pt.IsInstanceOfType(v))
            {
                v = Convert.ChangeType(v, pt);
            }
            object[] args = new object[ps.Length];
            args[0] = v;
            for (int i = 1; i < ps.Length; i++)
                args[i] = ps[i].HasDefaultValue ? ps[i].DefaultValue : (ps[i].ParameterType.IsValueType ? Activator.CreateInstance(ps[i].ParameterType) : null);
            return args;
        }

        /// <summary>Calls the method if the object has it; an exception is logged as Unity does and swallowed.</summary>
        internal static object Call(object target, string name)
        {
            MethodInfo m = FindMethod(target.GetType(), name, null);
            if (m == null) return null;
            return Invoke(m, target, null);
        }

        internal static object Call(object target, string name, object arg)
        {
            MethodInfo m = FindMethod(target.GetType(), name, arg);
            if (m == null) return null;
            return Invoke(m, target, arg);
        }

        internal static object Invoke(MethodInfo m, object target, object arg)
        {
            try
            {
                return m.Invoke(target, ArgsFor(m, arg));
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }
    }

    internal static class Messaging
    {
        /// <summary>Calls methodName on every script of an active GameObject (disabled scripts too). True if any had it.</summary>
        internal static bool SendTo(GameObject go, string methodName, object value)
        {
            if (go == null || !go.activeInHierarchy || string.IsNullOrEmpty(methodName)) return false;
            bool received = false;
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if ((object)mb == null || mb.m_Destroyed) continue;
                MethodInfo m = LifecycleCache.FindMethod(mb.GetType(), methodName, value);
                if (m == null) continue;
                received = true;
                LifecycleCache.Invoke(m, mb, value);
            }
            return received;
        }
    }
}
