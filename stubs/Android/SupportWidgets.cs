// Stand-in for the support v7 widgets Toolbar and RecyclerView (Android.Support.V7.Widget).
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.Support.V7.Widget;

public class Toolbar : ViewGroup
{
    public Toolbar(Context context) : base(context) { }
    public string Title { get; set; }
}

public class LinearLayoutManager : RecyclerView.LayoutManager { public LinearLayoutManager(Context context) { } }

/// <summary>Every item gets a holder and a row (no viewport): SetAdapter and
/// NotifyDataSetChanged post a layout pass to the main looper that creates or drops holders to
/// match ItemCount and binds every item, as Android binds rows after the caller returns.</summary>
public class RecyclerView : ViewGroup
{
    Adapter adapter;
    internal readonly List<ViewHolder> Holders = new();
    public RecyclerView(Context context) : base(context) { }

    public void SetLayoutManager(LayoutManager layout) { }
    public Adapter GetAdapter() => adapter;

    public void SetAdapter(Adapter adapter)
    {
        if (this.adapter != null) this.adapter.Recycler = null;
        this.adapter = adapter;
        Holders.Clear();
        Children.Clear();
        if (adapter == null) return;
        adapter.Recycler = this;
        PostBind(adapter);
    }

    /// <summary>The pass binds only the adapter still set when it runs.</summary>
    internal void PostBind(Adapter posted) => Looper.MainLooper.Post(() => { if (adapter == posted) Bind(); });

    void Bind()
    {
        int count = adapter.ItemCount;
        if (Holders.Count > count) { Holders.RemoveRange(count, Holders.Count - count); Children.RemoveRange(count, Children.Count - count); }
        for (int i = 0; i < count; i++)
        {
            bool fresh = i == Holders.Count;
            if (fresh) Holders.Add(adapter.OnCreateViewHolder(this, 0));
            if (fresh) Add(Holders[i].ItemView);
            Holders[i].LayoutPosition = i;
            adapter.OnBindViewHolder(Holders[i], i);
            if (fresh) adapter.OnViewAttachedToWindow(Holders[i]);
        }
    }

    public abstract class LayoutManager { }

    public abstract class Adapter : Java.Lang.Object
    {
        internal RecyclerView Recycler;
        public abstract int ItemCount { get; }
        public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
        public abstract void OnBindViewHolder(ViewHolder holder, int position);
        public virtual long GetItemId(int position) => -1;
        public virtual void OnViewAttachedToWindow(Java.Lang.Object holder) { }
        public void NotifyDataSetChanged() => Recycler?.PostBind(this);
    }

    public abstract class ViewHolder : Java.Lang.Object
    {
        protected ViewHolder(View itemView) { ItemView = itemView; }
        public View ItemView { get; }
        public int LayoutPosition { get; internal set; }
    }
}
