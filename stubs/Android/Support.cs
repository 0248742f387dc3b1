// Stand-in for the AppCompat v7 app classes (AppCompatActivity, ActionBar, AlertDialog,
// AppCompatDialogFragment) and the support v4 FragmentManager.
using System;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.Support.V4.App
{
    public class FragmentManager
    {
        internal readonly Android.App.Activity Activity;
        internal FragmentManager(Android.App.Activity activity) { Activity = activity; }
    }
}

namespace Android.Support.V7.App
{
    using Android.Support.V4.App;
    using Toolbar = Android.Support.V7.Widget.Toolbar;

    public class AppCompatActivity : Android.App.Activity
    {
        public ActionBar SupportActionBar { get; private set; }
        public FragmentManager SupportFragmentManager => new FragmentManager(this);
        public void SetSupportActionBar(Toolbar toolbar) => SupportActionBar = new ActionBar();
    }

    public class ActionBar
    {
        internal bool HomeAsUp;
        internal ActionBar() { }
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => HomeAsUp = showHomeAsUp;
        /// <summary>
        /// Ignored in this stub; on Android it makes the home button clickable.
        /// </summary>
        public void SetHomeButtonEnabled(bool enabled) { }
    }

    public class AlertDialog : Android.App.Dialog
    {
        AlertDialog(Context context) : base(context) { }

        public void SetMessage(string message) => Message = message;
        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) => AddButton(whichButton, text, handler);

        public class Builder
        {
            readonly AlertDialog d;
            public Builder(Context context) { d = new AlertDialog(context); }
            /// <summary>
            /// The theme id is ignored here, unlike Android, which applies it to the dialog.
            /// </summary>
            public Builder(Context context, int themeResId) : this(context) { }
            public Builder SetTitle(string title) { d.Title = title; return this; }
            public Builder SetMessage(string message) { d.Message = message; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { d.AddButton(-1, text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { d.AddButton(-2, text, handler); return this; }
            public AlertDialog Create() => d;
        }
    }

    /// <summary>Show inflates the fragment's view (OnCreateView) into a dialog on the screen.</summary>
    public class AppCompatDialogFragment
    {
        Android.App.Dialog dialog;
        public bool ShowsDialog { get; set; } = true;

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        /// <summary>
        /// tag and ShowsDialog are ignored here; Android commits a fragment transaction under the
        /// tag.
        /// </summary>
        public void Show(FragmentManager manager, string tag)
        {
            dialog = new Android.App.Dialog(manager.Activity) { ContentView = OnCreateView(LayoutInflater.From(manager.Activity), null, null) };
            dialog.Show();
        }

        public void Dismiss() => dialog?.Dismiss();
    }
}
