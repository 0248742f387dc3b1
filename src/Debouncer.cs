using System;
using System.Threading;
using Android.OS;

/// <summary>
/// Runs only the last action passed in within the interval, and always runs it on the Android main
/// looper.
/// </summary>
public class Debouncer
{
    private DateTime timerStarted { get; set; } = DateTime.UtcNow.AddYears(-1);
    private System.Threading.Timer timer = null;

    /// <summary>
    /// Debounce the given Action based on the interval.  
    /// </summary>
    /// <param name="interval"></param>
    /// <param name="action"></param>
    public void Debounce(int interval, Action action, object param = null)
    {
        // Kill off any existing timer.
        timer?.Dispose();
        // A callback already running for a replaced timer finds the field pointing elsewhere and
        // posts nothing.
        timer = null;

        // Create a new timer.
        System.Threading.Timer created = null;
        created = timer = new System.Threading.Timer((o) =>
        {
            if (Interlocked.CompareExchange(ref timer, null, created) != created)
            {
                return;
            }

            created.Dispose();

            new Handler(Looper.MainLooper).Post(action);

        }, null, interval, System.Threading.Timeout.Infinite);
    }
}
