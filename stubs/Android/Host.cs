// Part of the Android stand-in, not an Android API: the host (Android.Host.DeviceHost) boots a
// device, launches activities and keeps the back stack, dialogs, toasts and external intents. The
// device program and the tests act as a user through it: each command checks on the main thread
// that the user could do it, then posts the touch and waits until the app is idle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Xamarin.Controls;
using Xamarin.Essentials;

namespace Android.Host;

/// <summary>An exception escaped a message on the main thread: the app crashed.</summary>
public sealed class AppCrashException : Exception
{
    internal AppCrashException(Exception e, int count) : base($"crash: {e.GetType().Name}: {e.Message} "
        + e.StackTrace?.Split('\n').FirstOrDefault()?.Trim() + (count > 1 ? $" (and {count - 1} more)" : ""), e) { }
}

public static class DeviceHost
{
    static readonly List<Activity> stack = new();
    internal static readonly List<Dialog> OpenDialogs = new();
    static Looper L => Looper.MainLooper;

    public static string DataDir { get; private set; }
    public static IReadOnlyList<Activity> Stack { get { lock (stack) return stack.ToArray(); } }
    public static Activity Top => Stack.LastOrDefault();
    public static IReadOnlyList<Dialog> Dialogs => OpenDialogs.ToArray();
    public static List<string> Toasts { get; } = new();
    public static List<Intent> ExternalIntents { get; } = new();

    /// <summary>A fresh device on dataDir (the app's data folders point there).</summary>
    public static void Boot(string dataDir)
    {
        DataDir = Path.GetFullPath(dataDir);
        Directory.CreateDirectory(DataDir);
        L.Reset();
        OnMain<object>(() => { foreach (var a in Stack.Reverse()) try { a.Destroy(); } catch (Exception) { } return null; });
        L.Reset();
        lock (stack) stack.Clear();
        OpenDialogs.Clear();
        lock (Toasts) Toasts.Clear();
        ExternalIntents.Clear();
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataDir);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", DataDir);
        Build.Serial = "unknown";
        Connectivity.NetworkAccess = NetworkAccess.Internet;
    }

    public static void Launch(System.Type activity)
    {
        L.Post(() => Start(new Intent(Application.Context, activity)));
        WaitIdle();
    }

    public static void LaunchMainLauncher(Assembly app) => Launch(app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
        ?? throw new InvalidOperationException($"{app.GetName().Name} has no MainLauncher activity"));

    /// <summary>An activity launch (on the main thread).</summary>
    internal static void Start(Intent intent)
    {
        AppRes.Use(intent.Component.Assembly);
        if (intent.Flags.HasFlag(ActivityFlags.NewTask | ActivityFlags.ClearTask))
            foreach (var a in Stack.Reverse()) a.Destroy();
        var below = Top;
        var activity = (Activity)Activator.CreateInstance(intent.Component);
        activity.Intent = intent;
        lock (stack) stack.Add(activity);
        activity.Create();
        activity.Resume();
        if (!activity.Destroyed) activity.EnsureMenu();
        if (below?.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true) below.Destroy();
    }

    internal static void Remove(Activity activity)
    {
        lock (stack) stack.Remove(activity);
        OpenDialogs.RemoveAll(d => d.Owner == activity);
    }

    /// <summary>Blocks until the main queue is empty, no message runs and no async void operation is
    /// pending, then rethrows a recorded crash.</summary>
    public static void WaitIdle(int timeoutMs = 10000)
    {
        if (L.IsCurrent) throw new InvalidOperationException("WaitIdle cannot run on the main thread");
        if (L.WaitIdle(timeoutMs) is string busy) throw new TimeoutException($"The app is not idle after {timeoutMs} ms ({busy}).\n{Describe()}");
    }

    /// <summary>Runs func on the main thread without waiting idle; its exception is rethrown as is.</summary>
    internal static T OnMain<T>(Func<T> func)
    {
        if (L.IsCurrent) return func();
        T result = default;
        ExceptionDispatchInfo error = null;
        using var done = new ManualResetEventSlim();
        L.Post(() =>
        {
            try { result = func(); }
            catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
            finally { done.Set(); }
        });
        if (!done.Wait(10000)) throw new TimeoutException("The main thread has been busy for 10 s.\n" + Describe());
        error?.Throw();
        return result;
    }

    public static T Run<T>(Func<T> func)
    {
        var result = OnMain(func);
        if (!L.IsCurrent) WaitIdle();
        return result;
    }

    public static void Run(Action action) => Run<object>(() => { action(); return null; });

    /// <summary>Waits idle repeatedly until condition (checked on the main thread) holds.</summary>
    public static void WaitUntil(Func<bool> condition, int timeoutMs = 10000)
    {
        long end = Environment.TickCount64 + timeoutMs;
        for (WaitIdle(timeoutMs); !OnMain(condition); Thread.Sleep(20), WaitIdle((int)Math.Max(1, end - Environment.TickCount64)))
            if (Environment.TickCount64 >= end) throw new TimeoutException($"Condition still false after {timeoutMs} ms.\n{Describe()}");
    }

    static IEnumerable<Dialog> TopDialogs(Activity top) => OpenDialogs.Where(d => d.Owner == top);

    static IEnumerable<View> Tree(View v) => v is ViewGroup g ? g.Children.SelectMany(Tree).Prepend(v) : new[] { v };

    /// <summary>The view with that id name on the top screen, open dialogs first; "ID#N" is the view
    /// with that id in row N of a RecyclerView.</summary>
    public static View Find(string id)
    {
        var top = Top ?? throw new InvalidOperationException("No activity on the screen");
        var parts = id.Split('#');
        int value = AppRes.Id("Id", parts[0]), row = parts.Length > 1 ? int.Parse(parts[1]) : -1;
        foreach (var root in TopDialogs(top).Reverse().Select(d => d.ContentView).Append(top.ContentView).Where(r => r != null))
            if ((row < 0 ? root.Find(value) : Tree(root).OfType<RecyclerView>().Where(r => row < r.Holders.Count)
                .Select(r => r.Holders[row].ItemView.Find(value)).FirstOrDefault(v => v != null)) is View found)
                return found;
        throw new InvalidOperationException($"No view '{id}' on {top.GetType().Name}");
    }

    /// <summary>A view the user can act on: shown, enabled, not under a dialog.</summary>
    static View Usable(string id, Activity top)
    {
        var v = Find(id);
        var root = v;
        while (root.Parent != null) root = root.Parent;
        if (!v.Shown) throw new InvalidOperationException($"{id} is hidden");
        if (!v.Enabled) throw new InvalidOperationException($"{id} is disabled");
        if (TopDialogs(top).LastOrDefault() is Dialog d && d.ContentView != root)
            throw new InvalidOperationException($"{id} is under the open dialog {d.Title}: press a button or go back first");
        return v;
    }

    /// <summary>check runs on the main thread (its exceptions are the caller's); the action it
    /// returns is then posted like a touch, so exceptions from the app are crashes.</summary>
    static void Do(Func<Activity, Action> check)
    {
        L.Post(OnMain(() => check(Top ?? throw new InvalidOperationException("No activity on the screen"))));
        WaitIdle();
    }

    static Exception Cannot(string id, View v, string what) => new InvalidOperationException($"{id} is a {v.GetType().Name}: cannot {what} it");

    /// <summary>Sets the text of an EditText ("yyyy-MM-dd" for a DatePicker, "HH:mm" for a TimePicker).</summary>
    public static void Type(string id, string text) => Do(top => Usable(id, top) switch
    {
        EditText e => () => e.Text = text,
        DatePicker d when DateTime.TryParse(text, out var day) => () => d.UpdateDate(day.Year, day.Month - 1, day.Day),
        TimePicker t when TimeSpan.TryParse(text, out var time) => () => { t.Hour = time.Hours; t.Minute = time.Minutes; },
        View v => throw Cannot(id, v, $"type \"{text}\" into"),
    });

    public static void Tap(string id) => Do(top => { var v = Usable(id, top); return () => v.PerformClick(); });

    /// <summary>Selects item n of a Spinner, clicks item n of a ListView or row n of a RecyclerView.</summary>
    public static void Pick(string id, int n) => Do(top =>
    {
        var v = Usable(id, top);
        int count = v is AdapterView a ? a.Adapter?.Count ?? 0 : v is RecyclerView r ? r.Holders.Count : throw Cannot(id, v, "pick in");
        if (n < 0 || n >= count) throw new InvalidOperationException($"{id} has {count} items: no item {n}");
        return v switch
        {
            Spinner s => () => s.SetSelection(n),
            ListView l => () => l.ClickItem(n),
            _ => () => ((RecyclerView)v).Holders[n].ItemView.PerformClick(),
        };
    });

    /// <summary>Draws a stroke on a SignaturePadView.</summary>
    public static void Sign(string id) => Do(top =>
    {
        var pad = Usable(id, top) as SignaturePadView ?? throw Cannot(id, Find(id), "sign");
        float x = 40 + 20 * pad.StrokeCount;
        return () => pad.AddStroke(new (float, float)[] { (x, 150), (x + 40, 60), (x + 80, 140), (x + 120, 50), (x + 160, 130) });
    });

    /// <summary>An options menu item by id name; "home" is the up arrow.</summary>
    public static void Menu(string id) => Do(top =>
    {
        if (TopDialogs(top).Any()) throw new InvalidOperationException("A dialog is open: press a button or go back first");
        if (id == "home" && (top as AppCompatActivity)?.SupportActionBar?.HomeAsUp != true) throw new InvalidOperationException($"{top.GetType().Name} has no up arrow");
        top.EnsureMenu();
        int value = id == "home" ? Android.Resource.Id.Home : AppRes.Id("Id", id);
        IMenuItem item = id == "home" ? new MenuItemImpl { ItemId = value } : top.OptionsMenu?.Items.FirstOrDefault(i => i.ItemId == value)
            ?? throw new InvalidOperationException($"{top.GetType().Name} has no menu item {id}");
        return () => top.OnOptionsItemSelected(item);
    });

    /// <summary>Presses the button with that text of the top dialog.</summary>
    public static void Press(string text) => Do(top =>
    {
        var d = TopDialogs(top).LastOrDefault() ?? throw new InvalidOperationException("No dialog is open");
        int i = d.Btns.FindIndex(b => string.Equals(b.Text, text, StringComparison.OrdinalIgnoreCase));
        if (i < 0) throw new InvalidOperationException($"The dialog has no button '{text}' (buttons: {string.Join(", ", d.Buttons)})");
        return () => d.Press(i);
    });

    /// <summary>Dismisses the open dialog if any, else OnBackPressed.</summary>
    public static void Back() => Do(top => TopDialogs(top).LastOrDefault() is Dialog d ? d.Dismiss : top.OnBackPressed);

    /// <summary>The top screen: activity (over the stack), menu, one line per view with an id,
    /// then dialogs, toasts and intents sent to other apps.</summary>
    public static string Describe()
    {
        var sb = new StringBuilder();
        var st = Stack;
        var top = st.LastOrDefault();
        if (top == null) sb.AppendLine("(no activity)");
        else
        {
            sb.AppendLine(top.GetType().Name + (st.Count > 1 ? " (over " + string.Join(" > ", st.SkipLast(1).Select(a => a.GetType().Name)) + ")" : ""));
            var menu = top.OptionsMenu?.Items.Select(i => AppRes.Name("Id", i.ItemId) + " " + Q(i.Title)).ToList() ?? new();
            if ((top as AppCompatActivity)?.SupportActionBar?.HomeAsUp == true) menu.Insert(0, "home");
            if (menu.Count > 0) sb.AppendLine("menu: " + string.Join(", ", menu));
            if (top.ContentView != null) Views(sb, top.ContentView, "");
            foreach (var d in TopDialogs(top).ToList())
            {
                sb.AppendLine("dialog" + (d.Title == null ? "" : " " + Q(d.Title)) + (d.Message == null ? "" : ": " + Q(d.Message)) + string.Concat(d.Buttons.Select(b => $" [{b}]")));
                if (d.ContentView != null) Views(sb, d.ContentView, "  ");
            }
        }
        lock (Toasts) foreach (var t in Toasts) sb.AppendLine("toast: " + t);
        foreach (var i in ExternalIntents.ToList()) sb.AppendLine("intent: " + i);
        return sb.ToString().TrimEnd();
    }

    static void Views(StringBuilder sb, View v, string indent)
    {
        if (v.Id != -1 && AppRes.Name("Id", v.Id) is string name) sb.AppendLine($"{indent}{name} {State(v)}");
        if (v is RecyclerView r)
        {
            // One line per row; identical consecutive rows are shown once ("#3-#19").
            var rows = r.Holders.Select(h => string.Join(" | ", Tree(h.ItemView).Where(c => c.Id != -1).Select(c => AppRes.Name("Id", c.Id) + " " + State(c)))).ToList();
            for (int i = 0, j; i < rows.Count; i = j)
            {
                for (j = i + 1; j < rows.Count && rows[j] == rows[i]; j++) { }
                sb.AppendLine($"{indent}  #{i}{(j > i + 1 ? $"-#{j - 1}" : "")} {rows[i]}");
            }
        }
        else if (v is ViewGroup g)
            foreach (var c in g.Children) Views(sb, c, indent);
    }

    static string State(View v)
    {
        string s = v switch
        {
            TextView t => " " + Q(t.Text) + (t.Text == "" && t.Hint != null ? " hint=" + Q(t.Hint) : "") + (t is CompoundButton { Checked: true } ? " checked" : ""),
            Toolbar tb => " " + Q(tb.Title),
            AdapterView a => " [" + string.Join(" | ", Enumerable.Range(0, Math.Min(a.Adapter?.Count ?? 0, 30))
                .Select(i => (i == (a as Spinner)?.SelectedItemPosition ? "*" : "") + i + " " + a.Adapter.Item(i))) + (a.Adapter?.Count > 30 ? " | …" : "") + "]",
            RecyclerView r => $" {r.Holders.Count} rows",
            ProgressBar p => p.Indeterminate ? " indeterminate" : $" {p.Progress}/{p.Max}",
            ImageView im => im.ShownBitmap != null ? $" bitmap {im.ShownBitmap.Width}x{im.ShownBitmap.Height}"
                : im.ShownResource != 0 ? " drawable " + AppRes.Name("Drawable", im.ShownResource) : " empty",
            SignaturePadView pad => pad.IsBlank ? " blank" : $" {pad.StrokeCount} strokes",
            DatePicker d => d.DateTime.ToString(" yyyy-MM-dd"),
            TimePicker tp => $" {tp.Hour:00}:{tp.Minute:00}",
            _ => "",
        };
        return v.GetType().Name + s + (v.Enabled ? "" : " disabled") + (v.Shown ? "" : " hidden");
    }

    static string Q(string s) => s == null ? "null" : "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "").Replace("\n", "\\n") + "\"";

    /// <summary>One device command (type ID TEXT, tap ID, pick ID N, sign ID, menu ID, press TEXT, back,
    /// show); returns the screen after it, "error: …", or "crash: …" and the screen.</summary>
    public static string Execute(string line)
    {
        try
        {
            var words = line.Trim().Split(' ', 2);
            string rest = words.Length > 1 ? words[1].Trim() : "";
            var args = rest.Split(' ', 2);
            string id = args[0], arg = args.Length > 1 ? args[1] : "";
            switch (words[0].ToLowerInvariant())
            {
                case "type": Type(id, arg.Replace("\\n", "\n")); break;
                case "tap": Tap(id); break;
                case "pick": Pick(id, int.Parse(arg)); break;
                case "sign": Sign(id); break;
                case "menu": Menu(id); break;
                case "press": Press(rest); break;
                case "back": Back(); break;
                case "show": WaitIdle(); break;
                default: return $"error: unknown command '{words[0]}' (type ID TEXT, tap ID, pick ID N, sign ID, menu ID, press TEXT, back, show)";
            }
            return Describe();
        }
        catch (AppCrashException e) { return e.Message + "\n" + Describe(); }
        catch (Exception e) { return "error: " + e.Message; }
    }
}
