// Stand-in for Android.Widget: text fields, buttons, check boxes, spinners and lists with
// ArrayAdapter, pickers, progress bars, image views and toasts, each holding the state the app
// sets and reads and raising the events it listens to.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Host;
using Android.OS;
using Android.Text;
using Android.Views;

namespace Android.Widget;

public class LinearLayout : ViewGroup { public LinearLayout(Context context) : base(context) { } }
public class ScrollView : ViewGroup { public ScrollView(Context context) : base(context) { } }

public class TextView : View
{
    string text = "";
    public TextView(Context context) : base(context) { }

    /// <summary>Never null; every set raises AfterTextChanged, even to the same value.</summary>
    public string Text { get => text; set { text = value ?? ""; AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs()); } }
    public string Hint { get; set; }
    public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
    public void SetTextColor(Color color) { }
}

public class EditText : TextView { public EditText(Context context) : base(context) { } }

public class AutoCompleteTextView : EditText
{
    public AutoCompleteTextView(Context context) : base(context) { }
    public BaseAdapter Adapter { get; set; }
}

public class Button : TextView { public Button(Context context) : base(context) { } }

public abstract class CompoundButton : Button
{
    bool isChecked;
    protected CompoundButton(Context context) : base(context) { }

    public bool Checked
    {
        get => isChecked;
        set { if (isChecked == value) return; isChecked = value; CheckedChange?.Invoke(this, new CheckedChangeEventArgs()); }
    }
    public event EventHandler<CheckedChangeEventArgs> CheckedChange;

    /// <summary>A tap toggles, then the click listeners run.</summary>
    public override bool PerformClick() { Checked = !Checked; return base.PerformClick(); }

    public class CheckedChangeEventArgs : EventArgs
    {
        internal CheckedChangeEventArgs() { }
    }
}

public class CheckBox : CompoundButton { public CheckBox(Context context) : base(context) { } }

public abstract class BaseAdapter : Java.Lang.Object
{
    public abstract int Count { get; }
    internal abstract object Item(int position);
}

/// <summary>Items are shown by ToString(); the list is kept by reference, as on Android.</summary>
public class ArrayAdapter<T> : BaseAdapter
{
    readonly IList<T> items;
    /// <summary>
    /// context and textViewResourceId are ignored in this stub; Android inflates each row from that
    /// layout resource.
    /// </summary>
    public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) { items = objects; }
    public override int Count => items.Count;
    internal override object Item(int position) => items[position];
}

public abstract class AdapterView : ViewGroup
{
    protected AdapterView(Context context) : base(context) { }
    public virtual BaseAdapter Adapter { get; set; }

    public class ItemClickEventArgs : EventArgs
    {
        internal ItemClickEventArgs(int position) { Position = position; }
        public int Position { get; }
    }

    public class ItemSelectedEventArgs : EventArgs
    {
        internal ItemSelectedEventArgs(int position) { Position = position; }
        public int Position { get; }
    }
}

public class Spinner : AdapterView
{
    BaseAdapter adapter;
    bool firstLayout;
    public Spinner(Context context) : base(context) { }

    /// <summary>Selects position 0 and, like the first layout on Android, posts ItemSelected(0).</summary>
    public override BaseAdapter Adapter
    {
        get => adapter;
        set
        {
            adapter = value;
            SelectedItemPosition = value != null && value.Count > 0 ? 0 : -1;
            firstLayout = SelectedItemPosition == 0;
            if (firstLayout)
                Looper.MainLooper.Post(() => { if (adapter == value && firstLayout) Select(SelectedItemPosition); });
        }
    }

    public int SelectedItemPosition { get; private set; } = -1;
    public object SelectedItem => SelectedItemPosition < 0 ? null : adapter.Item(SelectedItemPosition);
    public event EventHandler<ItemSelectedEventArgs> ItemSelected;

    /// <summary>Raises ItemSelected when the position changes, as on Android.</summary>
    public void SetSelection(int position) { if (position != SelectedItemPosition || firstLayout) Select(position); }

    void Select(int position)
    {
        firstLayout = false;
        SelectedItemPosition = position;
        ItemSelected?.Invoke(this, new ItemSelectedEventArgs(position));
    }
}

public class ListView : AdapterView
{
    public ListView(Context context) : base(context) { }
    public event EventHandler<ItemClickEventArgs> ItemClick;
    internal void ClickItem(int position) => ItemClick?.Invoke(this, new ItemClickEventArgs(position));
}

public class ProgressBar : View
{
    public ProgressBar(Context context) : base(context) { }
    public bool Indeterminate { get; set; } = true;
    public int Max { get; set; } = 100;
    public int Progress { get; set; }
}

public class ImageView : View
{
    public ImageView(Context context) : base(context) { }
    /// <summary>What the view shows: a drawable id, or a bitmap.</summary>
    public int ShownResource { get; private set; }
    public Bitmap ShownBitmap { get; private set; }
    public void SetImageResource(int resId) { ShownResource = resId; ShownBitmap = null; }
    public void SetImageBitmap(Bitmap bm) { ShownBitmap = bm; ShownResource = 0; }
}

public class DatePicker : View
{
    public DatePicker(Context context) : base(context) { }
    public DateTime DateTime { get; private set; } = DateTime.Today;
    public int DayOfMonth => DateTime.Day;
    public event EventHandler<DateChangedEventArgs> DateChanged;

    /// <summary>month is 0-based, as on Android.</summary>
    public void UpdateDate(int year, int month, int dayOfMonth)
    {
        // Raises DateChanged on every call, even for the date already set, unlike Android, which
        // notifies only when the date differs.
        DateTime = new DateTime(year, month + 1, dayOfMonth);
        DateChanged?.Invoke(this, new DateChangedEventArgs());
    }

    public class DateChangedEventArgs : EventArgs { internal DateChangedEventArgs() { } }
}

public class TimePicker : View
{
    int hour = DateTime.Now.Hour, minute = DateTime.Now.Minute;
    public TimePicker(Context context) : base(context) { }

    public int Hour { get => hour; set { hour = value; TimeChanged?.Invoke(this, new TimeChangedEventArgs()); } }
    public int Minute { get => minute; set { minute = value; TimeChanged?.Invoke(this, new TimeChangedEventArgs()); } }
    public event EventHandler<TimeChangedEventArgs> TimeChanged;
    /// <summary>
    /// Ignored in this stub; Android switches the picker between 12-hour and 24-hour display.
    /// </summary>
    public void SetIs24HourView(Java.Lang.Boolean is24HourView) { }

    public class TimeChangedEventArgs : EventArgs { internal TimeChangedEventArgs() { } }
}

public enum ToastLength { Short, Long }

public class Toast
{
    readonly string text;
    Toast(string text) { this.text = text; }
    /// <summary>
    /// duration is ignored and nothing is shown on screen; Show only appends the text to
    /// DeviceHost.Toasts.
    /// </summary>
    public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
    public void Show() { lock (DeviceHost.Toasts) DeviceHost.Toasts.Add(text); }
}
