/*
 * Shows one intervention, looked up by the integer "id" intent extra, and saves the user's edits
 * to it through DatasRepo as they are typed. OnCreate finds the views and wires the buttons, then
 * awaits BindDatas, which reads the record and fills the views. OnResume calls BindDatas again, so
 * coming back from the validation screen shows the stored state. While BindDatas is filling the
 * views, _BindingDatas is set so that UpdateDatas skips saving. The buttons open a notes dialog,
 * the validation screen or a maps app, and the options menu can delete the record after a
 * confirmation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using SwatMobile.Droid.Repos;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace SwatMobile.Droid
{
    [Activity(Label = "Détail de l'intervention", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ParentActivity = typeof(MainActivity), Theme = "@style/AppTheme.NoActionBar", WindowSoftInputMode = SoftInput.AdjustResize)]
    public class InterDetailActivity : AppCompatActivity
    {
        /// <summary>
        /// True only while BindDatas is writing into the views, so that the text-change events it
        /// raises do not save half-filled data.
        /// </summary>
        bool _BindingDatas;
        public Inter TheInter { get; private set; }

        /// <summary>
        /// Editable copies of the record's tasks, padded with blank rows; the adapter edits these
        /// objects and UpdateDatas reads them back.
        /// </summary>
        List<InterTask> tasks;
        private TaskItemAdapter tia;
        private TextView txtSubject;
        private RecyclerView lstTasks;
        private TextView txtClient;
        private TextView txtAdresse;
        private EditText iArriveeH;
        private EditText iArriveeM;
        private Button btArriveeNow;
        private TextView txtContactNom;
        private TextView txtContactTel;
        private EditText txtCommentaire;
        private LinearLayout pnlAddress;
        private Button btNotes;
        private Button btValider;
        private Button btRetour;

        /// <summary>
        /// Text-change handlers are attached only after the first bind, so filling the fields at
        /// startup does not trigger a save.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_inter_detail);

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            toolbar.Title = this.GetString(Resource.String.title_activity_inter_detail);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);

            txtSubject = FindViewById<TextView>(Resource.Id.txtInterSubject);
            lstTasks = FindViewById<RecyclerView>(Resource.Id.lstTasks);
            txtClient = FindViewById<TextView>(Resource.Id.txtInterClient);
            txtAdresse = FindViewById<TextView>(Resource.Id.txtInterAddress);
            iArriveeH = FindViewById<EditText>(Resource.Id.iArriveeH);
            iArriveeM = FindViewById<EditText>(Resource.Id.iArriveeM);
            btArriveeNow = FindViewById<Button>(Resource.Id.btArriveeNow);
            txtContactNom = FindViewById<TextView>(Resource.Id.txtContactNom);
            txtContactTel = FindViewById<TextView>(Resource.Id.txtContactTel);
            txtCommentaire = FindViewById<EditText>(Resource.Id.txtCommentaire);
            pnlAddress = FindViewById<LinearLayout>(Resource.Id.pnlAddress);
            btNotes = FindViewById<Button>(Resource.Id.btNotes);
            btNotes.Click += BtNotes_Click;
            btValider = FindViewById<Button>(Resource.Id.btValider);
            btValider.Click += BtValider_Click;
            btRetour = FindViewById<Button>(Resource.Id.btRetour);
            btRetour.Click += BtRetour_Click;
            pnlAddress.Click += PnlAddress_Click;

            await BindDatas();

            txtCommentaire.AfterTextChanged += async (s, e) => await UpdateDatas();
            iArriveeH.AfterTextChanged += async (s, e) => await UpdateDatas();
            iArriveeM.AfterTextChanged += async (s, e) => await UpdateDatas();
        }

        private void PnlAddress_Click(object sender, EventArgs e)
        {
            // Line breaks are removed, reserved characters encoded and runs of whitespace become "+"
            // to build a geo: query that a maps app can open; "1 rue X\r\nParis" becomes
            // "geo:0,0?q=1+rue+X+Paris".
            var addressUri = "geo:0,0?q=" + Android.Net.Uri.Encode(TheInter.Address.Replace("\r", "").Replace("\n", " "), " ");
            addressUri = Regex.Replace(addressUri, @"\s+", "+");
            var gmmIntentUri = Android.Net.Uri.Parse(addressUri);
            var mapIntent = new Intent(Intent.ActionView, gmmIntentUri);
            StartActivity(mapIntent);
        }

		private void BtNotes_Click(object sender, EventArgs e)
		{
            Android.Support.V7.App.AlertDialog.Builder dialogBuilder = new Android.Support.V7.App.AlertDialog.Builder(this, Resource.Style.ThemeOverlay_AppCompat_Dialog_Alert);

			// The neutral "OK" button only dismisses the dialog; when Notes is blank a fixed
			// message is shown instead.
			var alert = dialogBuilder.Create();
			alert.SetTitle("Notes de l'intervention");
            alert.SetMessage(string.IsNullOrWhiteSpace(TheInter.Notes) ? "Aucune note pour cette intervention." : TheInter.Notes);
			alert.SetButton((int)DialogButtonType.Neutral, "OK", (c, ev) =>
			{
				alert.Dismiss();
			});
			alert.Show();
		}

		/// <summary>
		/// Reloads the record every time the screen comes back to the foreground, so changes saved
		/// by other screens replace what is shown.
		/// </summary>
		protected override async void OnResume()
        {
            base.OnResume();
            await BindDatas();
        }

        private void BtRetour_Click(object sender, EventArgs e)
        {
            Finish();
            OverridePendingTransition(Resource.Animation.pull_in_left, Resource.Animation.push_out_right);
        }

        private void BtValider_Click(object sender, EventArgs e)
        {
            // Passes the same "id" key that BindDatas reads, so the next screen loads the same
            // record.
            Intent intent = new Intent(this, typeof(InterValiderActivity));
            intent.PutExtra("id", TheInter.Id);
            StartActivity(intent);
            OverridePendingTransition(Resource.Animation.pull_in_right, Resource.Animation.push_out_left);
        }

        /// <summary>
        /// Nothing is deleted until the user confirms. On "Supprimer" the record is deleted, a
        /// toast is shown, a sync is started and the screen closes. "Annuler" only closes the
        /// dialog.
        /// </summary>
        private void MenuDeleteClick()
        {
            Android.Support.V7.App.AlertDialog.Builder dialogBuilder = new Android.Support.V7.App.AlertDialog.Builder(this);

            dialogBuilder.SetTitle("Confirmation de suppression");
            dialogBuilder.SetMessage("Souhaitez-vous vraiment supprimer définitivement cette intervention ?");
            dialogBuilder.SetPositiveButton("Supprimer", async (senderAlert, args) =>
            {
                await DatasRepo.InterDelete(TheInter);
                Toast.MakeText(this, "L'intervention a été supprimée", ToastLength.Short).Show();
                SyncSession.Sync(true);
                Finish();
            });
            dialogBuilder.SetNegativeButton("Annuler", (senderAlert, args) =>
            {
            });
            Dialog dialog = dialogBuilder.Create();
            dialog.Show();
        }

        /// <summary>
        /// Both the Home button and the delete item still fall through to the base implementation
        /// for the return value.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    Finish();
                    break;
                case Resource.Id.action_delete:
                    MenuDeleteClick();
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Each call reads the record from DatasRepo again, so anything edited in the views and not
        /// yet saved is replaced by the stored values.
        /// </summary>
        private async Task BindDatas()
        {
            // Returns -1 when the extra is missing; the result for that id depends on
            // DatasRepo.InterById.
            var id = Intent.GetIntExtra("id", -1);
            TheInter = await DatasRepo.InterById(id);

            _BindingDatas = true;

            txtSubject.Text = TheInter.Subject;
            // Copies only AdditionalDuration and Desc into new objects, so row edits do not touch
            // TheInter.Tasks until UpdateDatas runs. The list is then padded to 20 rows: 3 stored
            // tasks get 17 blank rows, and 20 or more get none.
            tasks = TheInter.Tasks.Select(t => new InterTask() { AdditionalDuration = t.AdditionalDuration, Desc = t.Desc }).ToList();
            for (int i = tasks.Count; i < 20; i++)
                tasks.Add(new InterTask());
            // Each bind creates a new adapter and subscribes to its TextChanged event.
            tia = new TaskItemAdapter(this, tasks);
            lstTasks.SetLayoutManager(new LinearLayoutManager(this));
            lstTasks.SetAdapter(tia);
            // Validation is enabled according to the adapter's IsEmpty, and Tia_TextChanged
            // recomputes it on every edit.
            btValider.Enabled = !tia.IsEmpty;
            tia.TextChanged += Tia_TextChanged;

            txtClient.Text = TheInter.Client;
            // The display shows AddressClean's form of the address, while PnlAddress_Click builds
            // its query from the raw Address.
            txtAdresse.Text = TheInter.Address.AddressClean();
            iArriveeH.Text = TheInter.ArrivalTimeHours;
            iArriveeM.Text = TheInter.ArrivalTimeMinutes;
            btArriveeNow.Click += BtArriveeNow_Click;
            txtContactNom.Text = TheInter.Contact;
            txtContactTel.Text = TheInter.ContactPhone;
            txtCommentaire.Text = TheInter.Commentaire;

            // The notes button is tinted only when Notes has non-blank text.
            if(!string.IsNullOrWhiteSpace(TheInter.Notes))
            {
                btNotes.SetBackgroundColor(Android.Graphics.Color.DarkSeaGreen);
            }

            _BindingDatas = false;
        }

        /// <summary>
        /// Runs on each task edit: it refreshes the Valider state and then saves the whole record.
        /// </summary>
        private async void Tia_TextChanged()
        {
            btValider.Enabled = !tia.IsEmpty;
            await UpdateDatas();
        }

        /// <summary>
        /// Fills the arrival fields with the device's local time. The hour is not padded and the
        /// minute is padded to two digits, so 9:05 gives "9" and "05". Each assignment raises
        /// AfterTextChanged, so each one saves.
        /// </summary>
        private void BtArriveeNow_Click(object sender, EventArgs e)
        {
            var now = DateTime.Now;
            iArriveeH.Text = now.Hour.ToString();
            iArriveeM.Text = now.Minute.ToString("00");
        }

        /// <summary>
        /// Copies the comment, arrival time and non-blank tasks from the views into TheInter and
        /// saves it. It does nothing while a bind is in progress.
        /// </summary>
        private async Task UpdateDatas()
        {
            if (_BindingDatas)
                return;

            // Drops every row whose Desc is blank, including the padding rows. For example, 20
            // rows with 3 filled are saved as 3 tasks.
            var filteredtasks = tasks.Where(t => !string.IsNullOrWhiteSpace(t.Desc));
            TheInter.Commentaire = txtCommentaire.Text.Trim();
            TheInter.ArrivalTimeHours = iArriveeH.Text.Trim();
            TheInter.ArrivalTimeMinutes = iArriveeM.Text.Trim();
            TheInter.Tasks = filteredtasks.ToArray();

            await DatasRepo.InterSave(TheInter, true);
        }

        /// <summary>
        /// Every way of closing this screen goes through here and plays the slide-back animation.
        /// </summary>
        public override void Finish()
        {
            base.Finish();
            OverridePendingTransition(Resource.Animation.pull_in_left, Resource.Animation.push_out_right);
        }

        /// <summary>
        /// The inflated menu provides the action_delete item that OnOptionsItemSelected handles.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.inter_menu_item, menu);

            return base.OnCreateOptionsMenu(menu);
        }
    }
}
