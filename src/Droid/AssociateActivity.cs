/*
 * Runs the device pairing screen. The user picks a server URL, enters an account email and
 * password, and the code registers this device's identifier with that server and then runs a first
 * full sync. While the sync runs, a static progress event from SyncSession fills the progress bar
 * and status label. The last email that was entered is kept in a small file in app storage so the
 * next launch can prefill it. On success the activity closes; on failure it shows an alert and
 * unlocks the form for another try.
 */
using System;
using System.IO;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using SwatMobile.Droid.Repos;

namespace SwatMobile.Droid
{
    /// <summary>
    /// Portrait-only pairing screen. AdjustResize shrinks the layout when the soft keyboard opens
    /// instead of letting the keyboard cover the fields.
    /// </summary>
    [Activity(Label = "Association de la tablette", WindowSoftInputMode = SoftInput.AdjustResize, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class AssociateActivity : Activity
    {
        // Where, in the internal storage, we keep the last account email that was successfully used to
        // connect to SWAT
        string _lastUsernameFilePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "__lastUserName");
        /// <summary>
        /// IO-safe getter/setter for the last account email that was successfully used to connect to SWAT
        /// This value is saved in the application's local storage to be loaded again next time the 
        /// user launches the app
        /// </summary>
        private string LastUsername
        {
            get
            {
                // With no saved file, as on a first launch, the getter returns null, and OnCreate
                // then puts focus on the email field instead of the password field.
                if (!File.Exists(_lastUsernameFilePath))
                {
                    return null;
                }
                return File.ReadAllText(_lastUsernameFilePath);
            }
            set
            {
                // The setter overwrites the whole file. It runs at the start of BtAssocier_Click,
                // before registration, so the email is kept even when pairing fails.
                File.WriteAllText(_lastUsernameFilePath, value);
            }
        }

        private Spinner lstServeur;
        private EditText iUsername;
        private EditText iPassword;
        private Button btAssocier;
        private ProgressBar pgBar;
        private TextView lblSerial;
        private TextView lblAssociateInfo;
        private TextView lblVersion;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_associate);

            lstServeur = FindViewById<Spinner>(Resource.Id.lstServeur);
            iUsername = FindViewById<EditText>(Resource.Id.iUsername);
            iPassword = FindViewById<EditText>(Resource.Id.iPassword);
            btAssocier = FindViewById<Button>(Resource.Id.btAssocier);
            pgBar = FindViewById<ProgressBar>(Resource.Id.pgBarPairing);
            lblSerial = FindViewById<TextView>(Resource.Id.lblSerial);
            lblAssociateInfo = FindViewById<TextView>(Resource.Id.lblAssociateInfo);
            lblVersion = FindViewById<TextView>(Resource.Id.lblVersion);

            lblVersion.Text = 
                this.GetType().Assembly.GetName().Version.ToString(3);

            // SERVICE_URL, when set, puts another server first in the list.
            lstServeur.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerDropDownItem, new string[]{
            System.Environment.GetEnvironmentVariable("SERVICE_URL"),
            "https://server.example",
            "https://staging.server.example"
            }.Where(url => !string.IsNullOrEmpty(url)).ToArray());

            // One handler watches both fields: the button is enabled only when email and password
            // each contain a non-whitespace character.
            EventHandler<Android.Text.AfterTextChangedEventArgs> FormChanged = (sender, e) => {
                btAssocier.Enabled = !string.IsNullOrWhiteSpace(iUsername.Text) && !string.IsNullOrWhiteSpace(iPassword.Text);
            };

            iUsername.AfterTextChanged += FormChanged;
            iPassword.AfterTextChanged += FormChanged;

            string login = LastUsername;

            // Assigning Text fires AfterTextChanged, so FormChanged runs here; with the password
            // still empty, it leaves the button disabled. This is why the handlers are attached
            // first.
            iUsername.Text = login;
            if (string.IsNullOrWhiteSpace(login))
            {
                iUsername.RequestFocus();    
            }
            else
            {
                iPassword.RequestFocus();
            }


            // Shows the same identifier that BtAssocier_Click later sends to SyncSession.Register,
            // prefixed with "#".
            lblSerial.Text = "#" + Helpers.GetDeviceId();

            // This is a static event, so it is unsubscribed once pairing succeeds or the activity
            // is destroyed; a handler left attached would keep this activity reachable.
            SyncSession.SyncProgress += SyncSession_SyncProgress;

            btAssocier.Click += BtAssocier_Click;
        }

        protected override void OnDestroy()
        {
            // Removing a handler that is already detached is a no-op for a C# event, so this is
            // harmless after the removal done on success.
            SyncSession.SyncProgress -= SyncSession_SyncProgress;
            base.OnDestroy();
        }

        /// <summary>
        /// Percent uses integer division, e.g. current 3 and total 12 give (300 / 12) = 25 %. The
        /// label keeps its "Synchronisation " prefix, which the error path relies on.
        /// </summary>
        private void SyncSession_SyncProgress(int current, int total)
        {
            pgBar.Indeterminate = false;
            pgBar.Max = total;
            pgBar.Progress = current;
            lblAssociateInfo.Text = "Synchronisation initiale ... (" + ((current * 100) / total).ToString() + " %)";
        }

        

        /// <summary>
        /// Registration and sync run in sequence, and each step first writes its own status text.
        /// On any exception the form is unlocked and the activity stays open; only a full success
        /// reaches Finish().
        /// </summary>
        private async void BtAssocier_Click(object sender, EventArgs e)
        {
            LastUsername = iUsername.Text.Trim();
            // All inputs stay disabled across both awaits so a second tap cannot start a parallel
            // registration.
            iUsername.Enabled = iPassword.Enabled = lstServeur.Enabled = btAssocier.Enabled = false;

            pgBar.Indeterminate = true;
            try
            {
                lblAssociateInfo.Text = "Enregistrement de la tablette ...";

                // The trimmed email and password and the selected spinner entry (a URL string from
                // the adapter) are passed together with the device identifier.
                await SyncSession.Register(
                    Helpers.GetDeviceId(),
                    iUsername.Text.Trim(),
                    iPassword.Text.Trim(),
                    lstServeur.SelectedItem.ToString()
                    );

                lblAssociateInfo.Text = "Synchronisation initiale ...";
                await SyncSession.Sync(true);

                // Sync can finish without throwing but leave the session in an error state;
                // raising an exception here sends that case through the same catch block as other
                // failures.
                if (SyncSession.State == SyncSessionState.SyncError)
                {
                    throw new Exception(SyncSession.SyncError);
                }
            }
            catch (Exception ex)
            {
                lblAssociateInfo.Text = (lblAssociateInfo.Text.StartsWith("Synchronisation ") ? "Echec de la synchronisation" : "Echec de l'enregistrement");
                
                new AlertDialog.Builder(this)
                    .SetTitle("Erreur d'enregistrement")
                    .SetMessage(ex.Message)
                    .SetNeutralButton("Ok", (senderAlert, args) => (senderAlert as AlertDialog).Dismiss()).Create().Show();

                iUsername.Enabled = iPassword.Enabled = lstServeur.Enabled = btAssocier.Enabled = true;
                pgBar.Indeterminate = false;
                return;
            }

            // Finish runs before the transition is chosen, so the slide animation applies to
            // leaving this screen.
            Finish();
            OverridePendingTransition(Resource.Animation.abc_slide_in_top, Resource.Animation.abc_slide_out_bottom);

            SyncSession.SyncProgress -= SyncSession_SyncProgress;
        }
    }
}
