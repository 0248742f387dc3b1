// Stand-in for Android.App: activities on one back stack (kept by Android.Host.DeviceHost),
// launched and finished through the main looper as Android does, and dialogs.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;
using Android.Views;

namespace Android.App;

[AttributeUsage(AttributeTargets.Class)]
public sealed class ActivityAttribute : Attribute
{
    public string Label { get; set; }
    public string Theme { get; set; }
    public bool MainLauncher { get; set; }
    public bool NoHistory { get; set; }
    public ScreenOrientation ScreenOrientation { get; set; }
    public Type ParentActivity { get; set; }
    public SoftInput WindowSoftInputMode { get; set; }
}

public class Application : Context { public static Context Context { get; } = new Application(); }

public class Activity : Context
{
    internal View ContentView;
    internal bool Finishing, Destroyed;
    internal MenuImpl OptionsMenu;

    public Intent Intent { get; set; }
    public MenuInflater MenuInflater { get; } = new MenuInflater();

    protected virtual void OnCreate(Bundle savedInstanceState) { }
    protected virtual void OnResume() { }
    protected virtual void OnDestroy() { }
    public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
    public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
    public virtual void OnBackPressed() => Finish();

    public void SetContentView(int layoutResID) => ContentView = LayoutInflater.From(this).Inflate(layoutResID, null, false);
    public T FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);
    /// <summary>
    /// Does nothing in this stub; Android plays the given enter and exit animations on the
    /// transition.
    /// </summary>
    public void OverridePendingTransition(int enterAnim, int exitAnim) { }

    public void RunOnUiThread(Action action) { if (Looper.MainLooper.IsCurrent) action(); else Looper.MainLooper.Post(action); }

    /// <summary>Posts the launch; an intent without an activity class goes to another app.</summary>
    public void StartActivity(Intent intent)
    {
        if (intent.Component == null) DeviceHost.ExternalIntents.Add(intent);
        else Looper.MainLooper.Post(() => DeviceHost.Start(intent));
    }

    /// <summary>Posted: leaves the stack, OnDestroy, then the new top is resumed.</summary>
    public virtual void Finish()
    {
        if (Finishing || Destroyed) return;
        Finishing = true;
        Looper.MainLooper.Post(() =>
        {
            bool wasTop = DeviceHost.Top == this;
            Destroy();
            var top = DeviceHost.Top;
            if (wasTop && top != null && !top.Finishing) top.Resume();
        });
    }

    internal void EnsureMenu()
    {
        var menu = new MenuImpl();
        if (OptionsMenu == null && OnCreateOptionsMenu(menu)) OptionsMenu = menu;
    }

    /// <summary>
    /// The saved state is always null here; Android passes the saved Bundle when it re-creates an
    /// activity.
    /// </summary>
    internal void Create() => OnCreate(null);
    internal void Resume() => OnResume();

    internal void Destroy()
    {
        if (Destroyed) return;
        Destroyed = Finishing = true;
        DeviceHost.Remove(this);
        OnDestroy();
    }
}

public class Dialog
{
    internal readonly Context Owner;
    internal View ContentView;
    internal readonly List<(int Which, string Text, EventHandler<DialogClickEventArgs> Handler)> Btns = new();

    public Dialog(Context context) { Owner = context; }

    public string Title { get; internal set; }
    public string Message { get; internal set; }
    public IReadOnlyList<string> Buttons => Btns.Select(b => b.Text).ToList();

    public void SetTitle(string title) => Title = title;

    public void Show()
    {
        if (Owner is Activity a && a.Destroyed)
            throw new InvalidOperationException($"BadTokenException: cannot show a dialog for {a.GetType().Name}, which is destroyed");
        if (!DeviceHost.OpenDialogs.Contains(this)) DeviceHost.OpenDialogs.Add(this);
    }

    public void Dismiss() => DeviceHost.OpenDialogs.Remove(this);

    internal void AddButton(int which, string text, EventHandler<DialogClickEventArgs> handler) { Btns.RemoveAll(b => b.Which == which); Btns.Add((which, text, handler)); }

    /// <summary>A button press: its handler gets this dialog as sender, then the dialog closes.</summary>
    internal void Press(int index)
    {
        var b = Btns[index];
        b.Handler?.Invoke(this, new DialogClickEventArgs());
        Dismiss();
    }
}

public class AlertDialog : Dialog
{
    AlertDialog(Context context) : base(context) { }

    public class Builder
    {
        readonly AlertDialog d;
        public Builder(Context context) { d = new AlertDialog(context); }
        public Builder SetTitle(string title) { d.Title = title; return this; }
        public Builder SetMessage(string message) { d.Message = message; return this; }
        public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { d.AddButton(-3, text, handler); return this; }
        /// <summary>
        /// Each call returns the one dialog made with the builder, while Android's Builder creates
        /// a new AlertDialog on every Create.
        /// </summary>
        public AlertDialog Create() => d;
    }
}
