/*
 * Runs the second step of creating an intervention for the customer whose id arrives in the
 * "CustomerId" intent extra. It loads that customer's contacts into a spinner placed between a
 * prompt entry and a "new contact" entry. It also combines a date picker and a time picker into a
 * single value stored as ticks. When the user taps Suivant, it builds an Inter from the form,
 * saves it through the repository and opens the new record's detail screen above a fresh main
 * screen.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Support.V4.App;
using Android.Widget;
using Android.Content.PM;
using Android.Views;
using Android.Graphics;
using Android.Provider;
using System.Collections.Generic;

namespace SwatMobile.Droid
{
    [Activity(Label = "@string/title_newinter2", Theme = "@style/AppTheme.NoActionBar", WindowSoftInputMode = Android.Views.SoftInput.AdjustResize, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class NewInter2Activity : AppCompatActivity
    {
        private string CustomerId;
        private CustomerAccount Customer;

        private Spinner lstContacts;

        
        private List<CustomerContact> contacts;

        private EditText iPrenom;
        private EditText iNom;
        private EditText iEmail;
        private EditText iTel;
        private Button btSuivant;
        private Button btRetour;

        private DatePicker iDate;
        private TimePicker iHeure;
        private TextView iDateHeure;

        private EditText iObjet;

        private TextView lblClient;
        private EditText iAdresse;

        
        /// <summary>
        /// async void: everything before the first await is wired at once, while the contact list
        /// and customer are filled in later on the UI thread. Events can therefore fire before
        /// contacts or Customer exist, which the guards in the handlers cover.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.SetContentView(Resource.Layout.activity_newinter2);

            var toolbar = this.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            toolbar.Title = this.GetString(Resource.String.title_newinter2);
            this.SetSupportActionBar(toolbar);

            this.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            this.SupportActionBar.SetHomeButtonEnabled(true);

            this.CustomerId = this.Intent.GetStringExtra("CustomerId");
            
            lstContacts = FindViewById<Spinner>(Resource.Id.lstContacts);
            iPrenom = FindViewById<EditText>(Resource.Id.iPrenom);
            iNom = FindViewById<EditText>(Resource.Id.iNom);
            iEmail = FindViewById<EditText>(Resource.Id.iEmail);
            iTel = FindViewById<EditText>(Resource.Id.iTel);
            
            lblClient = FindViewById<TextView>(Resource.Id.lblClient);
            iAdresse = FindViewById<EditText>(Resource.Id.iAdresse);

            // Spinner layout: index 0 is the prompt, the loaded contacts follow, and "-- Nouveau
            // contact --" is last. Both extra entries use Guid.Empty. For example, 3 contacts from
            // the repository give 5 entries, with real contacts at positions 1 to 3.
            var ret =  await Repos.DatasRepo.CustomerContactByAccount(CustomerId);
            contacts = new List<CustomerContact>(ret);
            contacts.Insert(0, new CustomerContact(Guid.Empty, null, null, "Choisissez un contact", null, null, null, null, null));
            contacts.Add(new CustomerContact(Guid.Empty, null, null, "-- Nouveau contact --", null, null, null, null, null));
            
            // ArrayAdapter shows each item's ToString(), so the two placeholder rows display only
            // the text put in Prenom.
            lstContacts.Adapter = new ArrayAdapter<CustomerContact>(this, Android.Resource.Layout.SimpleSpinnerDropDownItem, contacts);
            lstContacts.ItemSelected += LstContacts_ItemSelected;

            btSuivant = FindViewById<Button>(Resource.Id.btSuivant);
            btSuivant.Click += BtSuivant_Click;
            btRetour = FindViewById<Button>(Resource.Id.btRetour);
            btRetour.Click += BtRetour_Click;

            iDate = FindViewById<DatePicker>(Resource.Id.iDate);
            iDate.DateChanged += IDateHeure_DateChanged;
            iHeure = FindViewById<TimePicker>(Resource.Id.iHeure);
            iHeure.TimeChanged += IDateHeure_DateChanged;
            // Forces 24-hour selection to match the HH:mm text written into iDateHeure.
            iHeure.SetIs24HourView(Java.Lang.Boolean.True);
            iDateHeure = FindViewById<TextView>(Resource.Id.iDateHeure);
            // Called once directly so that iDateHeure.Tag holds ticks before BtSuivant_Click can
            // read it.
            IDateHeure_DateChanged(this, null);
            

            iObjet = FindViewById<EditText>(Resource.Id.iObjet);
            
            // One handler serves all five text fields, so every edit re-evaluates whether Suivant
            // may be pressed.
            EventHandler<Android.Text.AfterTextChangedEventArgs> UpdateFormEvent = (sender, e) => {
                UpdateBtSuivant();
            };

            iObjet.AfterTextChanged += UpdateFormEvent;
            iNom.AfterTextChanged += UpdateFormEvent;
            iPrenom.AfterTextChanged += UpdateFormEvent;
            iEmail.AfterTextChanged += UpdateFormEvent;
            iTel.AfterTextChanged += UpdateFormEvent;
            
            // Customer is assigned only here, so BtSuivant_Click does nothing until this await has
            // finished.
            Customer = await Repos.DatasRepo.CustomerAccountById(CustomerId);
            lblClient.Text = Customer.Name + " - " + Customer.Ville + " [" + Customer.Commercial + "]";

            // The customer's full address is cleaned before being placed in the editable address
            // field that becomes Inter.Address.
            iAdresse.Text = Customer.AdresseComplete.AddressClean();
        }

        

        private void UpdateBtSuivant()
        {
            // Only first name, last name and subject are required; email and phone may stay empty.
            btSuivant.Enabled =
                !string.IsNullOrWhiteSpace(iNom.Text) && !string.IsNullOrWhiteSpace(iPrenom.Text) && !string.IsNullOrWhiteSpace(iObjet.Text);

        }
        private void IDateHeure_DateChanged(object sender, EventArgs e)
        {
            // Seconds are always 0. The month comes from the picker's DateTime and the day from
            // DayOfMonth.
            DateTime value = new DateTime(iDate.DateTime.Year, iDate.DateTime.Month, iDate.DayOfMonth, iHeure.Hour, iHeure.Minute, 0);
            // Writes a day name, two-digit day, month name, a literal "à" and 24-hour time such as
            // 14:07. Day and month names follow the current culture.
            iDateHeure.Text = value.ToString("dddd dd MMMM \\à HH:mm");
            // The boxed long in Tag is what BtSuivant_Click reads back with a (long) cast to build
            // StartTime.
            iDateHeure.Tag = value.Ticks;
        }

        private void BtRetour_Click(object sender, EventArgs e)
        {
            this.Finish();
        }

        private async void BtSuivant_Click(object sender, EventArgs e)
        {
            if (Customer == null) return;
            // The id returned for the new record is passed to InterDetailActivity as the "id"
            // extra.
            int interId = await Repos.DatasRepo.InterAddNew(new Inter
            {
                Address = iAdresse.Text.Trim(),
                StartTime = new DateTime((long)iDateHeure.Tag),
                CustomerCrmId = CustomerId,
                Client = Customer.Name,
                Contact = (iPrenom.Text.Trim() + " " + iNom.Text.Trim()).Trim(),
                ContactEmail = iEmail.Text.Trim(),
                ContactPhone = iTel.Text.Trim(),
                Subject = iObjet.Text.Trim(),
                TechId = Repos.SyncSession.Session.UserId
            }, true);

            // NewTask | ClearTask empties the back stack and makes MainActivity its root, so Back
            // from the detail screen lands on the main screen and not on this form.
            StartActivity(new Intent(this, typeof(MainActivity)).SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask));
            OverridePendingTransition(Resource.Animation.abc_slide_out_top, Resource.Animation.abc_slide_in_bottom);

            StartActivity(new Intent(this, typeof(InterDetailActivity)).PutExtra("id", interId));
            OverridePendingTransition(Resource.Animation.abc_slide_in_top, Resource.Animation.abc_slide_out_bottom);

            
        }


        /// <summary>
        /// Position 0 clears and locks the contact fields. The "new contact" entry clears them but
        /// leaves them editable. A real contact fills them and leaves them editable.
        /// </summary>
        private void LstContacts_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            if (contacts == null) return; // event when selected set before arrival ?'
            
            var c = contacts[e.Position];

            if (e.Position == 0 || c.Id == Guid.Empty)
            {
                iPrenom.Text = iNom.Text = iEmail.Text = iTel.Text = "";
            }
            iPrenom.Enabled = iNom.Enabled = iEmail.Enabled = iTel.Enabled = e.Position != 0;

            if (e.Position != 0 && c.Id != Guid.Empty)
            {
                iPrenom.Text = c.Prenom;
                iNom.Text = c.Nom;
                iEmail.Text = c.Email;
                // Tel1 is preferred; Tel2 is used only when Tel1 is null or empty.
                iTel.Text = (string.IsNullOrEmpty(c.Tel1) ? c.Tel2 : c.Tel1);
            }

            
        }

        /// <summary>
        /// The toolbar's up arrow closes the screen the same way as the Retour button.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                this.Finish();
            }
            return base.OnOptionsItemSelected(item);
        }
        /// <summary>
        /// Every close of this screen, whether from Retour, the up arrow or elsewhere, gets this
        /// slide animation.
        /// </summary>
        public override void Finish()
        {
            base.Finish();
            this.OverridePendingTransition(Resource.Animation.abc_slide_in_bottom, Resource.Animation.abc_slide_out_top);
        }
    }
}
