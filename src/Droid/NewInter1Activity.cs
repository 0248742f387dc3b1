/*
 * Searches customer accounts as the user types and starts a new visit for the picked one. Field
 * edits go through the debouncer, so Search runs after a pause in typing; it replaces the
 * customers array and builds a fresh list adapter over it. A tap maps the row's position back into
 * that same array to pass the customer's Id on, and the up arrow just finishes the screen.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using SwatMobile.Droid.Repos;

namespace SwatMobile.Droid
{
    /// <summary>
    /// First step of a new visit: the customer search. The chosen account goes on to
    /// NewInter2Activity.
    /// </summary>
    [Activity(Label = "@string/title_newinter1", Theme = "@style/AppTheme.NoActionBar", WindowSoftInputMode = Android.Views.SoftInput.AdjustResize, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class NewInter1Activity : AppCompatActivity
    {
        // Milliseconds without typing before the search runs.
        private const int SEARCH_DELAY = 300;

        private readonly Debouncer debouncer = new Debouncer();
        /// <summary>
        /// Kept in step with the list: each search assigns it first, then builds the shown adapter
        /// on it, so a tap position indexes the array on screen.
        /// </summary>
        private CustomerAccount[] customers = new CustomerAccount[0];

        private EditText iRecherche;
        private ListView lstClients;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.SetContentView(Resource.Layout.activity_newinter1);

            var toolbar = this.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            toolbar.Title = this.GetString(Resource.String.title_newinter1);
            this.SetSupportActionBar(toolbar);

            this.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            this.SupportActionBar.SetHomeButtonEnabled(true);

            iRecherche = FindViewById<EditText>(Resource.Id.iRecherche);
            lstClients = FindViewById<ListView>(Resource.Id.lstClients);

            iRecherche.AfterTextChanged += (sender, e) => debouncer.Debounce(SEARCH_DELAY, Search);
            lstClients.ItemClick += LstClients_ItemClick;
        }

        /// <summary>
        /// Reads the field when it runs, so a search uses the text as it stands after the pause,
        /// not at the keystroke that scheduled it.
        /// </summary>
        private async void Search()
        {
            var keyword = iRecherche.Text.Trim();
            // A blank field lists nothing.
            customers = string.IsNullOrEmpty(keyword) ? new CustomerAccount[0] : await DatasRepo.CustomerAccountSearch(keyword);
            // ArrayAdapter shows each CustomerAccount by its ToString, so that method decides the
            // row text.
            lstClients.Adapter = new ArrayAdapter<CustomerAccount>(this, Android.Resource.Layout.SimpleListItem1, customers);
        }

        private void LstClients_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var intent = new Intent(this, typeof(NewInter2Activity));
            intent.PutExtra("CustomerId", customers[e.Position].Id);
            StartActivity(intent);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                this.Finish();
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}
