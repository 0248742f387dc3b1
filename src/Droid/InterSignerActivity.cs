/*
 * Shows a summary of one job, loaded by the "id" intent extra, and collects the customer's
 * signature or a no-signature mark before moving on to the end screen. OnCreate loads the job,
 * wires the views and calls BindDatas, which rebuilds the summary through BuildBon and caches it
 * in TheInter.Bon. While the job is unsigned, the validate button follows the pad's strokes and
 * the no-signature box. Once the job carries a signature, BindDatas locks the screen, shows the
 * stored image and reveals the mileage panel. Contact changes and mileage saves both write to the
 * same job object, then rebind or save it.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using System.Text;
using Android.Graphics;
using SwatMobile.Droid.Repos;
using Xamarin.Essentials;
using Android.Widget;
using Xamarin.Controls;
using System.Linq;
using Android.Content;
using Android.Net;

namespace SwatMobile.Droid
{
    [Activity(Label = "Signer l'intervention", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Theme = "@style/AppTheme.NoActionBar", WindowSoftInputMode = Android.Views.SoftInput.AdjustPan)]
    public class InterSignerActivity : AppCompatActivity
    {
        Button btValider;
        Button btRetour;
        TextView lblClient;
        TextView lblDate;
        TextView lblObjet;
        TextView lblDetail;
        TextView lblCommentaire;
        TextView lblMaterielLivre;
        TextView lblMateriel;
        TextView lblArrivee;
        TextView lblDuree;
        EditText lblTech;
        EditText iContactClient;
        SignaturePadView signClient;
        ImageView signClientImage;
        ImageView signTech;
        CheckBox chkNoSignature;
        TextView chkNoSignatureLbl;
        LinearLayout pnlKm;
        EditText iKm;
        Button btSaveKm;

        /// <summary>
        /// Job shown and edited here. It is null until InterById completes in OnCreate, and every
        /// handler and BindDatas read it.
        /// </summary>
        public Inter TheInter { get; private set; }
        TextView lblClientContact;

        protected async override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_inter_signer);

            // Falls back to -1 when the extra is absent, and that value is passed to InterById as
            // is.
            var id = Intent.GetIntExtra("id", -1);

            // Get datas
            TheInter = await DatasRepo.InterById(id);

            // Views are looked up and handlers attached only after the await, so no handler and no
            // BindDatas call can run before TheInter is set.
            btValider = FindViewById<Button>(Resource.Id.btValider);
            btValider.Click += BtValider_Click;
            btRetour = FindViewById<Button>(Resource.Id.btRetour);
            btRetour.Click += BtRetour_Click;

            lblClient = FindViewById<TextView>(Resource.Id.lblClient);
            lblDate = FindViewById<TextView>(Resource.Id.lblDate);
            lblObjet = FindViewById<TextView>(Resource.Id.lblObjet);
            lblDetail = FindViewById<TextView>(Resource.Id.lblDetail);
            lblCommentaire = FindViewById<TextView>(Resource.Id.lblCommentaire);
            lblMaterielLivre = FindViewById<TextView>(Resource.Id.lblMaterielLivre);
            lblMateriel = FindViewById<TextView>(Resource.Id.lblMateriel);
            lblArrivee = FindViewById<TextView>(Resource.Id.lblArrivee);
            lblDuree = FindViewById<TextView>(Resource.Id.lblDuree);
            lblTech = FindViewById<EditText>(Resource.Id.lblTech);
            iContactClient = FindViewById<EditText>(Resource.Id.iContactClient);
            signClient = FindViewById<SignaturePadView>(Resource.Id.signClient);
            signClientImage = FindViewById<ImageView>(Resource.Id.signClientImage);
            signTech = FindViewById<ImageView>(Resource.Id.signTech);
            chkNoSignature = FindViewById<CheckBox>(Resource.Id.chkNoSignature);
            chkNoSignatureLbl = FindViewById<TextView>(Resource.Id.chkNoSignatureLbl);
            pnlKm = FindViewById<LinearLayout>(Resource.Id.pnlKm);
            iKm = FindViewById<EditText>(Resource.Id.iKm);
            btSaveKm = FindViewById<Button>(Resource.Id.btSaveKm);
            lblClientContact = FindViewById<TextView>(Resource.Id.lblClientContact);

            // Drawing a stroke enables validate and clearing the pad disables it, so a blank pad
            // cannot be submitted unless the no-signature box is checked.
            signClient.StrokeCompleted += (sender, args) =>
            {
                btValider.Enabled = true;
            };

            signClient.Cleared += (sender, args) =>
            {
                btValider.Enabled = false;
            };

            chkNoSignature.CheckedChange += ChkNoSignature_CheckedChange;
            // Tapping the label toggles the checkbox, which raises CheckedChange just as a direct
            // tap does.
            chkNoSignatureLbl.Click += (sender, args) => { chkNoSignature.Checked = !chkNoSignature.Checked; };

            lblClientContact.Click += LblClientContact_Click;
            btSaveKm.Click += BtSaveKm_Click;

            BindDatas();
        }

        void LblClientContact_Click(object sender, EventArgs e)
        {
            // On empeche le changement du contact une fois la signature faite
            if (TheInter.SignatureEncoded != null)
                return;
            // The picker lists contacts for the job's customer CRM id. On selection, both the
            // job's contact fields and the cached Bon are updated. BindDatas then rebuilds Bon
            // from Contact and ContactEmail, because the signature is still null on this path, and
            // it refills iContactClient.
            var selector = new ModalSelectContact(TheInter.CustomerCrmId);
            selector.ShowsDialog = true;
            selector.ContactSelected += async () =>
            {
                TheInter.Contact = selector.SelectedContactName;
                TheInter.ContactEmail = selector.SelectedContactEmail;
                TheInter.Bon.EmailClient = selector.SelectedContactEmail;
                TheInter.Bon.Interlocuteur = selector.SelectedContactName;
                BindDatas();
            };
            selector.Show(SupportFragmentManager, "SelectContactFragment");
        }

        async void BtSaveKm_Click(object sender, EventArgs e)
        {
            int km = 0;
            // TryParse leaves km at 0 when the text is empty or not a number, so such an entry
            // stores 0 as the mileage. The confirmation dialog opens only after the save has
            // completed and Sync has been called.
            int.TryParse(iKm.Text, out km);
            TheInter.Km = km;
            await DatasRepo.InterSave(TheInter, true);
            SyncSession.Sync(true);

            // Confirmation
            var alert = new Android.Support.V7.App.AlertDialog.Builder(this);
            alert.SetTitle("Mise à jour des kilomètres");
            alert.SetMessage("Le kilométrage a été mis à jour.");
            alert.SetPositiveButton("OK", (senderAlert, args) =>
            {
                (senderAlert as Android.Support.V7.App.AlertDialog).Dismiss();
            });
            var dialog = alert.Create();
            dialog.Show();
        }

        /// <summary>
        /// Checking hides the pad and shows the no-signature image in its place. Unchecking brings
        /// the pad back and enables validate only if it holds strokes: drawing, checking, then
        /// unchecking leaves validate enabled.
        /// </summary>
        void ChkNoSignature_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (chkNoSignature.Checked)
            {
                signClient.Visibility = Android.Views.ViewStates.Gone;
                signClientImage.SetImageResource(Resource.Drawable.nosignature);
                signClientImage.Visibility = Android.Views.ViewStates.Visible;
                btValider.Enabled = true;
            }
            else
            {
                signClient.Visibility = Android.Views.ViewStates.Visible;
                signClientImage.Visibility = Android.Views.ViewStates.Gone;
                btValider.Enabled = !signClient.IsBlank;
            }
        }

        void BtRetour_Click(object sender, EventArgs e)
        {
            Finish();
        }

        Bitmap GetSignatureBitmap()
        {
            return signClient.GetImage(true, true);
        }

        /// <summary>
        /// The interlocutor comes from the editable box, trimmed, so manual edits override what
        /// BindDatas filled. The signature is stored as base64 in _SignatureEncoded: the bundled
        /// no-signature drawable when the box is checked, otherwise the pad image. After the save,
        /// InterFinActivity opens with the same id, and this activity is not finished, so it stays
        /// below it.
        /// </summary>
        async void BtValider_Click(object sender, EventArgs e)
        {
            // Save
            TheInter.Bon.Interlocuteur = iContactClient.Text.Trim();
            TheInter._SignatureEncoded = chkNoSignature.Checked
                ? BitmapFactory.DecodeResource(Resources, Resource.Drawable.nosignature).ToBase64String()
                : GetSignatureBitmap().ToBase64String();
            await DatasRepo.InterSave(TheInter, true);

            var nextIntent = new Intent(this, typeof(InterFinActivity));
            nextIntent.PutExtra("id", TheInter.Id);

            StartActivity(nextIntent);
            OverridePendingTransition(Resource.Transition.transitionpush_left_enteract, Resource.Transition.transitionpush_left_exitract);
        }

        BonInter BuildBon()
        {
            // Once the job is signed, the contact name and email come from the previously cached
            // Bon, so they stay as they were at signing. Before that, they follow the job's
            // Contact and ContactEmail. Tech is the session user's full name, not a job field.
            var bon = new BonInter
            {
                Arrivee = TheInter.ArrivalTimeString,
                Client = TheInter.Client,
                Date = TheInter.StartTime.ToShortDateString(),
                Duree = TheInter.DurationString,
                Interlocuteur = TheInter.SignatureEncoded != null ? TheInter.Bon.Interlocuteur : TheInter.Contact,
                EmailClient = TheInter.SignatureEncoded != null ? TheInter.Bon.EmailClient : TheInter.ContactEmail,
                Tech = SyncSession.Session.FullName,
                Objet = TheInter.Subject,
            };

            var sb = new StringBuilder();
            // Keeps only tasks with a non-blank description, one per line. For example, "Pose", "
            // " and "Test" give "Pose\nTest", because Trim removes the final newline.
            foreach (var task in TheInter.Tasks.Where(tsk => !string.IsNullOrWhiteSpace(tsk.Desc)))
            {
                sb.AppendLine(task.Desc);
            }

            bon.Detail = sb.ToString().Trim();
            bon.Commentaire = TheInter.Commentaire;

            var sbm = new StringBuilder();
            foreach (var materiel in TheInter.Materiel)
            {
                // Each row reads quantity x label, e.g. 2 and "Câble" give "2 x Câble". The
                // trailing newline is not trimmed, and an empty list gives "", which hides
                // lblMaterielLivre in BindDatas.
                sbm.AppendLine($"{materiel.Qte} x {materiel.Label}");
            }
            bon.Materiel = sbm.ToString();

            return bon;
        }

        void BindDatas()
        {
            // BuildBon reads the previous TheInter.Bon for a signed job, so the new Bon replaces
            // it only after it has been built.
            var bon = BuildBon();

            lblArrivee.Text = bon.Arrivee;
            lblClient.Text = bon.Client;
            lblDate.Text = bon.Date;
            lblDetail.Text = bon.Detail;
            lblDuree.Text = bon.Duree;
            lblObjet.Text = bon.Objet;
            lblTech.Text = bon.Tech;
            iContactClient.Text = bon.Interlocuteur;
            lblCommentaire.Text = bon.Commentaire;
            lblMateriel.Text = bon.Materiel;

            lblMaterielLivre.Visibility = string.IsNullOrWhiteSpace(bon.Materiel) ? Android.Views.ViewStates.Gone : Android.Views.ViewStates.Visible;

            iKm.Text = TheInter.Km.ToString();
            // The mileage panel appears only once the job has a signature.
            pnlKm.Visibility = (TheInter.SignatureEncoded == null) ? Android.Views.ViewStates.Gone : Android.Views.ViewStates.Visible;

            // Cache le bon
            TheInter.Bon = bon;

            // Get Tech sign
            signTech.SetImageBitmap(SyncSession.Session.SignatureEncoded.Base64StringToBitmap());

            // Signature Client
            if (TheInter.SignatureEncoded != null)
            {
                // For a signed job, this hides the checkbox, its label, validate and the pad,
                // shows the stored signature and locks the contact box. LblClientContact_Click
                // checks the same condition to refuse contact changes.
                chkNoSignature.Visibility = chkNoSignatureLbl.Visibility = Android.Views.ViewStates.Gone;
                btValider.Visibility = Android.Views.ViewStates.Gone;
                signClient.Visibility = Android.Views.ViewStates.Gone;
                var bmp = TheInter.SignatureEncoded.Base64StringToBitmap();
                signClientImage.SetImageBitmap(bmp);
                signClientImage.Visibility = Android.Views.ViewStates.Visible;
                iContactClient.Enabled = false;
            }
            else if (TheInter._SignatureEncoded != null)
            {
                // For an unsigned job with _SignatureEncoded set, this loads that image into
                // signClientImage without changing its visibility.
                var bmp = TheInter._SignatureEncoded.Base64StringToBitmap();
                signClientImage.SetImageBitmap(bmp);
            }
        }

        /// <summary>
        /// Retour calls Finish, so leaving by that button plays the pop-right transition, the
        /// reverse of the push used when opening the next screen.
        /// </summary>
        public override void Finish()
        {
            base.Finish();
            OverridePendingTransition(Resource.Transition.transitionpop_right_enteract, Resource.Transition.transitionpop_right_exitract);
        }
    }
}
