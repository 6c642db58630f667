using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace GameHost
{
    // Inside the namespace, so that it wins over the game's own global class Task.
    using Task = System.Threading.Tasks.Task;

    /// <summary>
    /// Runs the engine's frames for the host and the tests. The game hands Firebase's results on
    /// with Task.ContinueWith, which would run them on a pool thread at wall-clock speed while the
    /// frames run on simulated time: the race would decide whether a sign-in or version check beats
    /// its timeout. Here each frame runs under a task scheduler of the main thread, so those
    /// continuations (already completed in the stand-ins) run right after the frame that asked, and
    /// a run repeats exactly. All engine calls run on one main thread of their own, as in Unity
    /// (the caller waits): the tests' runner calls from pool threads, which code such as Loom tells
    /// apart from the main thread.
    /// </summary>
    public static class Frames
    {
        private sealed class MainThreadScheduler : TaskScheduler
        {
            private readonly Queue<Task> _queue = new Queue<Task>();

            protected override void QueueTask(Task task) { lock (_queue) _queue.Enqueue(task); }
            protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) { return false; }
            protected override IEnumerable<Task> GetScheduledTasks() { lock (_queue) return _queue.ToArray(); }

            public void RunPending()
            {
                while (true)
                {
                    Task next;
                    lock (_queue)
                    {
                        if (_queue.Count == 0) return;
                        next = _queue.Dequeue();
                    }
                    TryExecuteTask(next);
                }
            }
        }

        private static readonly MainThreadScheduler Scheduler = new MainThreadScheduler();
        private static readonly BlockingCollection<System.Action> Work = new BlockingCollection<System.Action>();
        private static readonly Thread Main = StartMainThread();

        private static Thread StartMainThread()
        {
            Thread t = new Thread(() => { foreach (System.Action a in Work.GetConsumingEnumerable()) a(); });
            t.Name = "Main Thread";
            t.IsBackground = true;
            t.Start();
            return t;
        }

        /// <summary>Runs an engine call on the main thread, under its scheduler, then the continuations it queued; waits for it.</summary>
        public static void OnMainThread(System.Action action)
        {
            if (Thread.CurrentThread == Main) { Execute(action); return; }
            ExceptionDispatchInfo error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                Work.Add(() =>
                {
                    try { Execute(action); }
                    catch (System.Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null) error.Throw();
        }

        private static void Execute(System.Action action)
        {
            Task t = Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, Scheduler);
            Scheduler.RunPending();
            t.GetAwaiter().GetResult();
        }

        public static void Frame(float dt) { OnMainThread(() => EngineLoop.RunFrame(dt)); }

        /// <summary>Frames of 1/30 s for that span of simulated time (or until the application quits).</summary>
        public static void Run(float seconds)
        {
            const float dt = 1f / 30f;
            int frames = (int)System.Math.Ceiling(seconds / dt - 1e-4);
            for (int i = 0; i < frames && !EngineLoop.HasQuit; i++) Frame(dt);
        }
    }
}
