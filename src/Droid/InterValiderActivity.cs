/*
 * Lets the technician enter worked time, mileage and materials for one job, loaded by the "id"
 * extra, saving the job after each edit before going on to the signing screen. OnCreate wires the
 * buttons and text watchers, then BindDatas loads the job, fills a material list padded to 20 rows
 * and pre-fills the duration and mileage. UpdateDatas copies all three boxes and the adapter's
 * rows back into TheInter and saves it. Both the text watchers and the adapter's ItemChanged event
 * call it. Validate passes only the id, so the signing screen reloads what was last saved.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using System.Linq;
using SwatMobile.Droid.Repos;
using Android.Content;
using System.Collections.Generic;
using Android.Widget;
using Android.Text;

namespace SwatMobile.Droid
{
    [Activity(Label = "Valider l'intervention", Theme = "@style/AppTheme.NoActionBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = Android.Views.SoftInput.AdjustResize)]
    public class InterValiderActivity : AppCompatActivity
    {
        RecyclerView lstMateriel;
        Button btValider;
        Button btRetour;
        EditText iDureeH;
        EditText iDureeM;
        EditText iKm;

        /// <summary>
        /// Null until BindDatas has loaded the job. UpdateDatas checks this before saving.
        /// </summary>
        public Inter TheInter { get; private set; }

        protected async override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_inter_valider);

            lstMateriel = FindViewById<RecyclerView>(Resource.Id.lstMateriel);
            btValider = FindViewById<Button>(Resource.Id.btValider);
            btValider.Click += BtValider_Click;
            btRetour = FindViewById<Button>(Resource.Id.btRetour);
            btRetour.Click += BtRetour_Click;
            iDureeH = FindViewById<EditText>(Resource.Id.iDureeH);
            iDureeM = FindViewById<EditText>(Resource.Id.iDureeM);
            iKm = FindViewById<EditText>(Resource.Id.iKm);
            // Any edit to hours, minutes or km saves the whole job. These handlers can fire before
            // BindDatas has set TheInter and the adapter; UpdateDatas then saves nothing.
            iDureeH.AfterTextChanged += async (s, e) => await UpdateDatas();
            iDureeM.AfterTextChanged += async (s, e) => await UpdateDatas();
            iKm.AfterTextChanged += async (s, e) => await UpdateDatas();

            await BindDatas();
        }

        void BtRetour_Click(object sender, EventArgs e)
        {
            Finish();
        }

        void BtValider_Click(object sender, EventArgs e)
        {
            var nextIntent = new Intent(this, typeof(InterSignerActivity));
            nextIntent.PutExtra("id", TheInter.Id);

            StartActivity(nextIntent);
            OverridePendingTransition(Resource.Transition.transitionpush_left_enteract, Resource.Transition.transitionpush_left_exitract);
        }

        async System.Threading.Tasks.Task BindDatas()
        {
            // get data
            var id = Intent.GetIntExtra("id", -1);

            // The id is -1 when the extra is absent.
            TheInter = await DatasRepo.InterById(id);

            // Force avec 20 lignes minimum
            List<MaterielLine> mats = TheInter.Materiel.ToList();
            // For example, a job with 3 material lines gets 17 blank ones appended, giving 20
            // editable rows.
            while (mats.Count < 20)
            {
                mats.Add(new MaterielLine());
            }

            // The adapter is set before the text boxes are filled, because filling them fires the
            // watchers and UpdateDatas casts the list's adapter.
            lstMateriel.SetLayoutManager(new LinearLayoutManager(this));
            var adapter = new MaterielItemAdapter(this, mats);
            adapter.ItemChanged += async () =>
            {
                await UpdateDatas();
            };

            lstMateriel.SetAdapter(adapter);

            TimeSpan duration;
            var now = DateTime.Now;
            // With no stored duration and a past start, elapsed time is shown: started 1h30 ago
            // gives 1 and 30. A stored 95 minutes gives 1 and 35. A future start with no stored
            // duration gives 0 and 00.
            if (TheInter.Duration == 0 && TheInter.StartTime < now)
                duration = DateTime.Now.Subtract(TheInter.StartTime);
            else
                duration = new TimeSpan(0, TheInter.Duration, 0);

            // A mileage of 0 shows as an empty box. Each of the three assignments fires
            // AfterTextChanged and so a save; by the last one, all three boxes hold the bound
            // values.
            iKm.Text = TheInter.Km > 0 ? TheInter.Km.ToString() : "";
            // Whole days count in the hours: 26h05 elapsed shows as 26 and 05. The minutes are
            // always two digits.
            iDureeH.Text = ((int)duration.TotalHours).ToString();
            iDureeM.Text = duration.Minutes.ToString("00");

        }

        async System.Threading.Tasks.Task UpdateDatas()
        {
            if (TheInter == null) return;
            int heures = 0;
            int minutes = 0;
            int km = 0;
            int.TryParse(iDureeH.Text, out heures);
            int.TryParse(iDureeM.Text, out minutes);
            // Unparsable entries count as 0, and TimeSpan carries minutes over 59 into hours, so 1
            // and 75 store 135 minutes.
            var dureeMinutes = (int)(new TimeSpan(heures, minutes, 0)).TotalMinutes;
            int.TryParse(iKm.Text, out km);
            var adapter = (MaterielItemAdapter)lstMateriel.GetAdapter();
            var materiels = adapter.Materiels;

            TheInter.Duration = dureeMinutes;
            TheInter.Km = km;
            // The job's material list is replaced by whatever rows the adapter currently holds.
            TheInter.Materiel = materiels;

            await DatasRepo.InterSave(TheInter, true);
        }

        public override void Finish()
        {
            base.Finish();
            OverridePendingTransition(Resource.Transition.transitionpop_right_enteract, Resource.Transition.transitionpop_right_exitract);
        }
    }
}
