// Stand-in for Android.Content: Context, Intent, intent flags and dialog click arguments.
using System;
using System.Collections.Generic;
using Android.Host;

namespace Android.Content;

public abstract class Context
{
    static readonly ContentResolver resolver = new();
    static readonly Android.Content.Res.Resources resources = new();
    public ContentResolver ContentResolver => resolver;
    public Android.Content.Res.Resources Resources => resources;
    public string GetString(int resId) => AppRes.String(resId);
}

public sealed class ContentResolver { internal ContentResolver() { } }

[Flags]
public enum ActivityFlags { ClearTask = 0x8000, NewTask = 0x10000000 }

public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }

public class DialogClickEventArgs : EventArgs { internal DialogClickEventArgs() { } }

public class Intent
{
    public const string ActionView = "android.intent.action.VIEW";
    readonly Dictionary<string, object> extras = new();

    /// <summary>
    /// The context is ignored and only the class is kept; Android also takes the package name from
    /// it for the component.
    /// </summary>
    public Intent(Context packageContext, Type type) { Component = type; }
    public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

    /// <summary>The activity class; null for an intent another app handles.</summary>
    internal Type Component { get; }
    internal ActivityFlags Flags { get; private set; }
    public string Action { get; }
    public Android.Net.Uri Data { get; }

    public Intent PutExtra(string name, int value) { extras[name] = value; return this; }
    public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
    public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;
    public string GetStringExtra(string name) => extras.TryGetValue(name, out var v) ? v as string : null;
    public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
    public override string ToString() => Component?.Name ?? Action + " " + Data;
}
