using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;

namespace Game.Tests
{
    /// <summary>
    /// Runs a test body as in a process of its own: the game's assembly, the host and these tests
    /// are loaded afresh into their own load context, so no static of the game, the stand-ins or the
    /// host carries over from one run to the next (EngineLoop.Reset alone leaves the game's statics).
    /// The body is a lambda; what it captures (strings, numbers, enums, arrays of strings or numbers)
    /// is copied into the new run.
    /// </summary>
    public static class Isolated
    {
        private static readonly string[] Fresh = { "Game", "Host", "Game.Tests" };

        private sealed class Context : AssemblyLoadContext
        {
            public Context() : base("isolated run", isCollectible: true) { }

            protected override Assembly Load(AssemblyName name)
            {
                if (Array.IndexOf(Fresh, name.Name) < 0) return null;
                return LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll"));
            }
        }

        /// <summary>True inside an isolated run (its copy of this class is the fresh one).</summary>
        private static bool Inside => AssemblyLoadContext.GetLoadContext(typeof(Isolated).Assembly) is Context;

        public static void Run(Action body) { Invoke(body); }

        public static T Run<T>(Func<T> body) { return (T)Invoke(body); }

        private static object Invoke(Delegate body)
        {
            if (Inside) return body.DynamicInvoke();
            // Each test starts on a new platform account, kept in memory unless the test names a folder.
            Environment.SetEnvironmentVariable("PLAYGAMES_DATA_DIR", null);
            Context context = new Context();
            try
            {
                Assembly tests = context.LoadFromAssemblyName(typeof(Isolated).Assembly.GetName());
                MethodInfo method = body.Method;
                Type type = tests.GetType(method.DeclaringType.FullName, true);
                object target = body.Target == null ? null : Copy(body.Target, type, tests);
                MethodInfo fresh = type.GetMethod(method.Name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                try { return fresh.Invoke(target, null); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
            }
            finally
            {
                StopMainThread(context);
                context.Unload();
            }
        }

        /// <summary>The lambda's closure, rebuilt from the fresh assembly's types.</summary>
        private static object Copy(object closure, Type freshType, Assembly tests)
        {
            FieldInfo singleton = freshType.GetField("<>9", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (singleton != null) return singleton.GetValue(null);
            object copy = Activator.CreateInstance(freshType);
            foreach (FieldInfo f in closure.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                object value = f.GetValue(closure);
                FieldInfo to = freshType.GetField(f.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (value == null || Plain(value.GetType())) to.SetValue(copy, value);
                else if (value.GetType().IsEnum) to.SetValue(copy, Enum.ToObject(to.FieldType, Convert.ToInt64(value)));
                else if (value.GetType().Assembly == typeof(Isolated).Assembly) to.SetValue(copy, Activator.CreateInstance(tests.GetType(value.GetType().FullName, true)));
                else throw new NotSupportedException("an isolated run cannot take a " + value.GetType().Name);
            }
            return copy;
        }

        private static bool Plain(Type t)
        {
            return t == typeof(string) || t.IsPrimitive || (t.IsArray && Plain(t.GetElementType()));
        }

        /// <summary>Lets the run's main thread (host/Frames.cs) end, so that its context can be unloaded.</summary>
        private static void StopMainThread(Context context)
        {
            foreach (Assembly a in context.Assemblies)
            {
                Type frames = a.GetType("GameHost.Frames");
                if (frames == null) continue;
                FieldInfo work = frames.GetField("Work", BindingFlags.Static | BindingFlags.NonPublic);
                if (work != null) work.FieldType.GetMethod("CompleteAdding", Type.EmptyTypes).Invoke(work.GetValue(null), null);
            }
        }
    }
}
