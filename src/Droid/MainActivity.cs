/*
 * Keeps the home list of visits and the sync status line current, and sends the user on to the
 * other screens. OnCreate wires the RecyclerView to one list of visits and subscribes to the
 * repository and sync events. OnResume and IntersUpdated both reload that list through BindDatas,
 * which refills it in place. Sync state changes are handled on the UI thread, where a refused key
 * ends the session and opens the pairing screen.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using SwatMobile.Droid.Repos;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace SwatMobile.Droid
{
    /// <summary>
    /// Home screen: the list of service visits and the state of the sync with the server.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.NoActionBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class MainActivity : AppCompatActivity
    {
        private RecyclerView lstInters;
        private TextView lblSyncState;
        private InterItemAdapter adapter;
        /// <summary>
        /// Handed to the adapter in OnCreate and never reassigned; BindDatas clears and refills
        /// this same instance.
        /// </summary>
        private readonly List<Inter> inters = new List<Inter>();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_main);

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            toolbar.Title = GetString(Resource.String.app_name);
            SetSupportActionBar(toolbar);

            lblSyncState = FindViewById<TextView>(Resource.Id.lblSyncState);
            lstInters = FindViewById<RecyclerView>(Resource.Id.lstInters);
            lstInters.SetLayoutManager(new LinearLayoutManager(this));
            adapter = new InterItemAdapter(this, inters);
            adapter.ItemClick += Adapter_ItemClick;
            lstInters.SetAdapter(adapter);

            // Both events are static: they are released in OnDestroy.
            DatasRepo.IntersUpdated += DatasRepo_IntersUpdated;
            SyncSession.SyncStateChanged += SyncSession_SyncStateChanged;
            // Shows the state the session is already in; without this the label keeps its layout
            // text until the next SyncStateChanged.
            ShowSyncState();
        }

        /// <summary>
        /// The list is reloaded each time the activity returns to the foreground, including when a
        /// screen it opened is closed.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();
            await BindDatas();
        }

        private async Task BindDatas()
        {
            var all = await DatasRepo.InterGetAll();
            // Cleared only after the read completes, so the old rows stay in the list while the
            // repository query is pending.
            inters.Clear();
            inters.AddRange(all);
            adapter.ResetSelection();
        }

        /// <summary>
        /// Raised from worker threads, so the list is reloaded on the UI thread.
        /// </summary>
        private void DatasRepo_IntersUpdated()
        {
            RunOnUiThread(async () => await BindDatas());
        }

        private void Adapter_ItemClick(object sender, int position)
        {
            var inter = adapter.GetInterAt(position);
            // A signed visit opens read-only on its report, where only the mileage can be corrected.
            var intent = new Intent(this, inter.SignatureEncoded != null ? typeof(InterSignerActivity) : typeof(InterDetailActivity));
            // The visit is passed by its Id under the key "id", which the opened screen has to
            // read with the same key.
            intent.PutExtra("id", inter.Id);
            StartActivity(intent);
            // Must follow StartActivity so that this slide pair replaces the default transition
            // for the launch just made.
            OverridePendingTransition(Resource.Animation.pull_in_right, Resource.Animation.push_out_left);
        }

        private void SyncSession_SyncStateChanged()
        {
            // Read on the raising thread before the post, so the unauthorized check sees the state
            // that raised this event; ShowSyncState reads the state again when it runs.
            var state = SyncSession.State;
            RunOnUiThread(() =>
            {
                // The server refused the key: the device has to be paired again.
                if (state == SyncSessionState.SyncUnauthorized)
                {
                    SyncSession.Destroy();
                    StartActivity(new Intent(this, typeof(AssociateActivity)));
                }
                ShowSyncState();
            });
        }

        private void ShowSyncState()
        {
            switch (SyncSession.State)
            {
                case SyncSessionState.SyncInProgress:
                    lblSyncState.Text = "Synchronisation en cours ...";
                    break;
                case SyncSessionState.SyncOK:
                    // The time is the clock when the label is set, not when the sync ended: a
                    // label refreshed by OnCreate at 14:05 shows 14:05 even if the sync finished
                    // at 13:50.
                    lblSyncState.Text = "Synchronisé à " + DateTime.Now.ToString("HH:mm");
                    break;
                case SyncSessionState.SyncError:
                    lblSyncState.Text = "Erreur de synchronisation : " + SyncSession.SyncError;
                    break;
                case SyncSessionState.NoSession:
                    lblSyncState.Text = "Tablette non associée";
                    break;
                // Any other SyncSessionState value falls to this label.
                default:
                    lblSyncState.Text = "Non synchronisé";
                    break;
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.menu_main, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.action_new_inter:
                    StartActivity(new Intent(this, typeof(NewInter1Activity)));
                    break;
                case Resource.Id.action_sync:
                    // Not enqueued: nothing happens while a sync is already running.
                    SyncSession.Sync(false);
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }

        protected override void OnDestroy()
        {
            DatasRepo.IntersUpdated -= DatasRepo_IntersUpdated;
            SyncSession.SyncStateChanged -= SyncSession_SyncStateChanged;
            base.OnDestroy();
        }
    }
}
