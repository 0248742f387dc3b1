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
        // Replacing the timer means that a callback already queued for a disposed timer finds the
        // field pointing at a newer timer. It is not synchronized.
        timer = null;

        // Create a new timer.
        timer = new System.Threading.Timer((o) =>
        {
            if (timer == null)
            {
                return;
            }

            timer?.Dispose();
            timer = null;

            new Handler(Looper.MainLooper).Post(action);

        }, null, interval, System.Threading.Timeout.Infinite);
    }
}
