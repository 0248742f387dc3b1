// Stand-in for Android.OS: Bundle, Build, Handler and the main Looper. MainLooper is the device's
// one main thread: a message queue with a SynchronizationContext installed on it that counts
// async void operations. An exception escaping a message is recorded as a crash and rethrown to
// the host on its next wait.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Host;

namespace Android.OS;

public sealed class Bundle { }

public static class Build
{
    /// <summary>"unknown" as on Android 8+; the host may set a serial.</summary>
    public static string Serial { get; set; } = "unknown";
}

public class Handler
{
    readonly Looper looper;
    public Handler(Looper looper) { this.looper = looper; }
    public bool Post(Action action) { looper.Post(action); return true; }
}

public sealed class Looper
{
    static readonly Lazy<Looper> main = new(() => new Looper());
    public static Looper MainLooper => main.Value;

    internal readonly object Gate = new();
    readonly Queue<Action> queue = new();
    readonly List<Exception> crashes = new();
    readonly Thread thread;
    bool running;
    internal volatile MainContext Context;

    Looper()
    {
        Context = new MainContext(this);
        thread = new Thread(Loop) { IsBackground = true, Name = "main" };
        thread.Start();
    }

    internal bool IsCurrent => Thread.CurrentThread == thread;

    internal void Post(Action action) { lock (Gate) { queue.Enqueue(action); Monitor.PulseAll(Gate); } }

    void Loop()
    {
        while (true)
        {
            Action action;
            lock (Gate)
            {
                while (queue.Count == 0) Monitor.Wait(Gate);
                action = queue.Dequeue();
                running = true;
            }
            SynchronizationContext.SetSynchronizationContext(Context);
            try { action(); }
            catch (Exception e) { lock (Gate) crashes.Add(e); }
            finally { lock (Gate) { running = false; Monitor.PulseAll(Gate); } }
        }
    }

    /// <summary>A new app process: queued messages and crashes are dropped, and the old context's
    /// continuations are ignored from now on.</summary>
    internal void Reset() { lock (Gate) { queue.Clear(); crashes.Clear(); Context = new MainContext(this); } }

    /// <summary>Null once nothing is queued, running or pending, else what is still busy at the
    /// timeout. A recorded crash is thrown.</summary>
    internal string WaitIdle(int timeoutMs)
    {
        long end = Environment.TickCount64 + timeoutMs;
        lock (Gate)
            while (true)
            {
                if (crashes.Count > 0)
                {
                    var e = new AppCrashException(crashes[0], crashes.Count);
                    crashes.Clear();
                    throw e;
                }
                if (queue.Count == 0 && !running && Context.Pending == 0) return null;
                long left = end - Environment.TickCount64;
                if (left <= 0) return $"{queue.Count} queued, running: {running}, async operations pending: {Context.Pending}";
                Monitor.Wait(Gate, (int)left);
            }
    }
}

sealed class MainContext : SynchronizationContext
{
    readonly Looper looper;
    internal int Pending;
    internal MainContext(Looper looper) { this.looper = looper; }

    public override void Post(SendOrPostCallback d, object state) { if (looper.Context == this) looper.Post(() => d(state)); }
    public override void OperationStarted() { lock (looper.Gate) Pending++; }
    public override void OperationCompleted() { lock (looper.Gate) { Pending--; Monitor.PulseAll(looper.Gate); } }
}
