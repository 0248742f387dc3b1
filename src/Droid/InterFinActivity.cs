/*
 * Final step for an intervention. It loads the record by the "id" intent extra and pre-fills the
 * client email. On validation it stores the signature and the email, saves the record, starts a
 * sync, and returns to MainActivity with the back stack cleared.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using SwatMobile.Droid.Repos;

namespace SwatMobile.Droid
{
    [Activity(Label = "Finaliser l'intervention", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Theme = "@style/AppTheme.NoActionBar", WindowSoftInputMode = SoftInput.AdjustPan)]
    public class InterFinActivity : AppCompatActivity
    {
        public Inter TheInter { get; private set; }
        private Button btValider;
        private Button btRetour;
        private EditText iEmail;

        /// <summary>
        /// The record is loaded before the views are looked up, so TheInter is set by the time the
        /// buttons have handlers.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            
            SetContentView(Resource.Layout.activity_inter_fin);

            var id = Intent.GetIntExtra("id", -1);
            TheInter = await DatasRepo.InterById(id);

            iEmail = FindViewById<EditText>(Resource.Id.iEmail);
            iEmail.Text = TheInter.ContactEmail;

            btValider = FindViewById<Button>(Resource.Id.btValider);
            btValider.Click += BtValider_Click;
            btRetour = FindViewById<Button>(Resource.Id.btRetour);
            btRetour.Click += BtRetour_Click;
            BindDatas();
        }

        private void BtRetour_Click(object sender, EventArgs e)
        {
            Finish();
        }

        private async void BtValider_Click(object sender, EventArgs e)
        {
            // Copies the pending signature into SignatureEncoded. Once that is non-null,
            // InterItemAdapter shows the row as locked.
            TheInter.SignatureEncoded = TheInter._SignatureEncoded;
            TheInter.Bon.EmailClient = iEmail.Text.Trim();
            await DatasRepo.InterSave(TheInter, true);
            SyncSession.Sync(true);
            
            Intent intent = new Intent(this, typeof(MainActivity));
            // NewTask together with ClearTask empties the back stack, so pressing Back from
            // MainActivity cannot reopen the finished intervention's screens.
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
            StartActivity(intent);
            OverridePendingTransition(Resource.Animation.pull_in_left, Resource.Animation.push_out_right);
        }

        private void BindDatas()
        {
        }

        public override void Finish()
        {
            base.Finish();
            OverridePendingTransition(Resource.Animation.pull_in_left, Resource.Animation.push_out_right);
        }
    }
}
