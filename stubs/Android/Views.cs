// Stand-in for Android.Views: View and ViewGroup, the options menu, and LayoutInflater, which
// builds views from the app's layout XML (Resources/layout/*.xml).
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Host;
using Android.Support.V7.Widget;
using Android.Widget;

namespace Android.Views;

public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

[Flags]
public enum SoftInput { AdjustResize = 16, AdjustPan = 32 }

public interface IMenu { }
public interface IMenuItem { int ItemId { get; } }

sealed class MenuImpl : IMenu { internal readonly List<MenuItemImpl> Items = new(); }
sealed class MenuItemImpl : IMenuItem { public int ItemId { get; set; } internal string Title; }

public class MenuInflater
{
    internal MenuInflater() { }

    public void Inflate(int menuRes, IMenu menu)
    {
        XNamespace a = LayoutInflater.Ns;
        foreach (var e in AppRes.Xml("Menu", "menu", menuRes).Descendants("item"))
            ((MenuImpl)menu).Items.Add(new MenuItemImpl { ItemId = AppRes.IdRef((string)e.Attribute(a + "id")), Title = AppRes.Text((string)e.Attribute(a + "title")) });
    }
}

public class View : Java.Lang.Object
{
    public View(Context context) { Context = context; }

    public Context Context { get; }
    public int Id { get; set; } = -1;
    public bool Enabled { get; set; } = true;
    public ViewStates Visibility { get; set; }
    public object Tag { get; set; }
    /// <summary>
    /// Always 0 in this stub because nothing is laid out; on Android it is the measured height in
    /// pixels after layout.
    /// </summary>
    public int Height => 0;
    internal ViewGroup Parent;

    public event EventHandler Click;
    public virtual bool PerformClick() { Click?.Invoke(this, EventArgs.Empty); return Click != null; }
    /// <summary>Nothing is drawn: colours change nothing the app reads back.</summary>
    public void SetBackgroundColor(Color color) { }
    /// <summary>
    /// Always true here and focus does not move; Android returns false when the view cannot take
    /// focus.
    /// </summary>
    public bool RequestFocus() => true;

    /// <summary>An id missing from the layout, or a view of another type, fails loudly.</summary>
    public T FindViewById<T>(int id) where T : View
    {
        var v = Find(id) ?? throw new InvalidOperationException($"No view '{AppRes.Name("Id", id) ?? id.ToString()}' in this layout");
        return v as T ?? throw new InvalidCastException($"View '{AppRes.Name("Id", id) ?? id.ToString()}' is a {v.GetType().Name}, not a {typeof(T).Name}");
    }

    internal virtual View Find(int id) => Id == id ? this : null;

    /// <summary>Visible itself and in every parent.</summary>
    internal bool Shown => Visibility == ViewStates.Visible && (Parent == null || Parent.Shown);
}

public abstract class ViewGroup : View
{
    internal readonly List<View> Children = new();
    protected ViewGroup(Context context) : base(context) { }

    /// <summary>
    /// There is no check here for a view that already has a parent; Android's ViewGroup throws in
    /// that case.
    /// </summary>
    internal void Add(View child) { child.Parent = this; Children.Add(child); }

    internal override View Find(int id)
    {
        if (Id == id) return this;
        foreach (var c in Children)
            if (c.Find(id) is View v) return v;
        return null;
    }
}

public class LayoutInflater
{
    internal static readonly XNamespace Ns = "http://schemas.android.com/apk/res/android";
    readonly Context context;
    LayoutInflater(Context context) { this.context = context; }

    public static LayoutInflater From(Context context) => new LayoutInflater(context);

    public View Inflate(int resource, ViewGroup root, bool attachToRoot)
    {
        var view = Build(AppRes.Xml("Layout", "layout", resource).Root, AppRes.Name("Layout", resource));
        if (root == null || !attachToRoot) return view;
        root.Add(view);
        return root;
    }

    View Build(XElement e, string layout)
    {
        string name = e.Name.LocalName;
        string A(string attr) => (string)e.Attribute(Ns + attr);
        View v = name switch
        {
            "LinearLayout" => new LinearLayout(context),
            "ScrollView" => new ScrollView(context),
            "TextView" => new TextView(context),
            "EditText" => new EditText(context),
            "AutoCompleteTextView" => new AutoCompleteTextView(context),
            "Button" => new Button(context),
            "CheckBox" => new CheckBox(context),
            "Spinner" => new Spinner(context),
            "ListView" => new ListView(context),
            "ProgressBar" => new ProgressBar(context),
            "ImageView" => new ImageView(context),
            "DatePicker" => new DatePicker(context),
            "TimePicker" => new TimePicker(context),
            "android.support.v7.widget.Toolbar" => new Toolbar(context),
            "android.support.v7.widget.RecyclerView" => new RecyclerView(context),
            "Xamarin.Controls.SignaturePadView" => new Xamarin.Controls.SignaturePadView(context),
            _ => throw new InvalidOperationException($"Layout {layout}: unknown view element <{name}>"),
        };
        try { if (A("id") is string id) v.Id = AppRes.IdRef(id); }
        catch (InvalidOperationException ex) { throw new InvalidOperationException($"Layout {layout}: {ex.Message}"); }
        if (v is TextView t)
        {
            if (A("text") is string text) t.Text = AppRes.Text(text);
            t.Hint = AppRes.Text(A("hint"));
        }
        if (A("enabled") == "false") v.Enabled = false;
        if (A("visibility") is string vis) v.Visibility = vis == "gone" ? ViewStates.Gone : vis == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
        if (v is CompoundButton cb && A("checked") == "true") cb.Checked = true;
        foreach (var child in e.Elements())
        {
            if (v is not ViewGroup g || v is AdapterView || v is RecyclerView)
                throw new InvalidOperationException($"Layout {layout}: <{name}> cannot hold child views");
            g.Add(Build(child, layout));
        }
        return v;
    }
}
