/*
 * Walks one visit through its screens with DeviceHost as the technician would: list, detail,
 * validation, signing, then the final screen. Two helpers chain the setup: OpenTodaysVisit pairs,
 * launches the list and opens row 1, and OpenSigner continues from there to the signing screen.
 * Each test reads the stored visit back with Visit(Users.Today), so every check covers what was
 * saved and not only what the screen shows.
 */
using Android.Graphics;
using Android.Host;
using Android.OS;
using Android.Views;
using Android.Widget;
using SwatMobile.Droid;
using SwatMobile.Droid.Repos;
using Xunit;

namespace SwatMobile.Tests;

/// <summary>
/// A visit from its detail to its signed report, as the technician goes through it.
/// </summary>
public class VisitJobTests : AppTest
{
    /// <summary>
    /// Pairs, then opens today's visit from the list.
    /// </summary>
    async Task OpenTodaysVisit()
    {
        await Pair();
        DeviceHost.Launch(typeof(MainActivity));
        // Row 1 is today's visit because the list is ordered by start time.
        DeviceHost.Pick("lstInters", 1);
        Assert.IsType<InterDetailActivity>(DeviceHost.Top);
    }

    async Task OpenSigner()
    {
        await OpenTodaysVisit();
        DeviceHost.Tap("btValider");
        // The first tap moves from the detail screen to validation (see
        // ValidationSavesDurationMileageAndParts), and the second moves from validation to
        // signing.
        DeviceHost.Tap("btValider");
        Assert.IsType<InterSignerActivity>(DeviceHost.Top);
    }

    [Fact]
    public async Task TheDetailSavesWhatIsTypedAndDeletesTheVisit()
    {
        await OpenTodaysVisit();
        Assert.Equal("Zone artisanale des Calanques\n13009 Marseille", Text("txtInterAddress"));
        // With all three task rows emptied, validation is disabled. Filling one row enables it
        // again, and only that trimmed row is stored.
        for (int n = 0; n < 3; n++)
            DeviceHost.Type($"TaskItemDesc#{n}", "");
        Assert.False(View<Button>("btValider").Enabled);
        DeviceHost.Type("TaskItemDesc#1", " Changer le tambour ");
        Assert.True(View<Button>("btValider").Enabled);
        DeviceHost.Type("iArriveeH", "8");
        DeviceHost.Type("iArriveeM", "5");
        DeviceHost.Type("txtCommentaire", " Tambour usé ");

        // No save button is pressed: the values read back here show that typed input is stored as
        // it is entered, with the comment trimmed.
        var saved = await Visit(Users.Today);
        Assert.Equal((8, 5), (saved.StartTime.Hour, saved.StartTime.Minute));
        Assert.Equal("Tambour usé", saved.Commentaire);
        Assert.Equal("Changer le tambour", Assert.Single(saved.Tasks).Desc);

        DeviceHost.Tap("btArriveeNow");
        // The one-minute window allows for the clock moving between the tap and this check.
        Assert.InRange(DateTime.Today.AddHours(int.Parse(Text("iArriveeH"))).AddMinutes(int.Parse(Text("iArriveeM"))), DateTime.Now.AddMinutes(-1), DateTime.Now);
        // The minute is zero-padded, so 5 is shown as "05".
        Assert.Equal(2, Text("iArriveeM").Length);

        DeviceHost.Tap("btNotes");
        Assert.Equal("Appeler M. Benali 30 min avant l'arrivée.", Assert.Single(DeviceHost.Dialogs).Message);
        DeviceHost.Press("OK");

        DeviceHost.Tap("pnlAddress");
        // The map intent uses the full address, including "BP 45", which is not shown on screen,
        // with spaces encoded as "+".
        Assert.Equal("geo:0,0?q=Zone+artisanale+des+Calanques+BP+45+13009+Marseille", DeviceHost.ExternalIntents.Single().Data.ToString());

        DeviceHost.Menu("action_delete");
        DeviceHost.Press("Supprimer");
        Assert.IsType<MainActivity>(DeviceHost.Top);
        Assert.Contains("L'intervention a été supprimée", DeviceHost.Toasts);
        Assert.DoesNotContain(await DatasRepo.InterGetAll(), i => i.Id == saved.Id);
    }

    [Fact]
    public async Task ValidationSavesDurationMileageAndParts()
    {
        await OpenTodaysVisit();
        DeviceHost.Tap("btValider");
        Assert.IsType<InterValiderActivity>(DeviceHost.Top);
        // The parts label suggests five entries.
        Assert.Equal(5, View<AutoCompleteTextView>("MaterielItemLabel#0").Adapter.Count);

        DeviceHost.Type("iDureeH", "1");
        DeviceHost.Type("iDureeM", "45");
        DeviceHost.Type("iKm", "32");
        DeviceHost.Type("MaterielItemQte#0", "2");
        DeviceHost.Type("MaterielItemLabel#0", " Câble réseau RJ45 3 m ");
        DeviceHost.Type("MaterielItemQte#1", "trois");

        var saved = await Visit(Users.Today);
        // A duration of 1 h 45 is stored as 60 + 45 = 105 minutes. The parts array holds 20 rows
        // even though only two were filled.
        Assert.Equal((105, 32, 20), (saved.Duration, saved.Km, saved.Materiel.Length));
        Assert.Equal((2, "Câble réseau RJ45 3 m"), (saved.Materiel[0].Qte, saved.Materiel[0].Label));
        // A quantity that is not a number, such as "trois", is stored as 0.
        Assert.Equal(0, saved.Materiel[1].Qte);

        // Reopened, with an hour typed while the visit loads, the screen shows what was stored.
        DeviceHost.Back();
        // The posted edit runs on the main looper after the reopened screen loads. The stored
        // values still win, and 105 shows that the typed "3" is never saved.
        DeviceHost.Run(() =>
        {
            View<Button>("btValider").PerformClick();
            new Handler(Looper.MainLooper).Post(() => View<EditText>("iDureeH").Text = "3");
        });
        Assert.Equal(("1", "45", "32"), (Text("iDureeH"), Text("iDureeM"), Text("iKm")));
        Assert.Equal(("2", "Câble réseau RJ45 3 m"), (Text("MaterielItemQte#0"), Text("MaterielItemLabel#0")));
        saved = await Visit(Users.Today);
        Assert.Equal((105, 32), (saved.Duration, saved.Km));
    }

    /// <summary>
    /// Decodes a stored signature so that its size can be compared.
    /// </summary>
    static Bitmap Image(string base64) => base64.Base64StringToBitmap();

    [Fact]
    public async Task SigningStoresThePendingSignature()
    {
        await OpenSigner();
        Assert.Equal(("Imprimerie du Vieux Port", Users.Today, Users.FullName), (Text("lblClient"), Text("lblObjet"), Text("lblTech")));
        Assert.Equal("Diagnostiquer le bourrage papier\nNettoyer le four\nRemplacer la cartouche de toner", Text("lblDetail").ReplaceLineEndings("\n"));
        Assert.NotNull(View<ImageView>("signTech").ShownBitmap);
        // Validation stays disabled until the client signs.
        Assert.False(View<Button>("btValider").Enabled);

        DeviceHost.Tap("lblClientContact");
        DeviceHost.Pick("lstEditContacts", 1);
        Assert.Equal("Lucie Fabre", Text("iContactClient"));
        // Choosing a contact also sets the visit's e-mail, not just the name field.
        Assert.Equal("l.fabre@imprimerie-vieuxport.example", ((InterSignerActivity)DeviceHost.Top).TheInter.ContactEmail);

        DeviceHost.Sign("signClient");
        DeviceHost.Tap("btValider");
        Assert.IsType<InterFinActivity>(DeviceHost.Top);
        var saved = await Visit(Users.Today);
        // Signing keeps the drawing pending in _SignatureEncoded and leaves SignatureEncoded null
        // until the visit is finished.
        Assert.Null(saved.SignatureEncoded);
        Assert.Equal("Lucie Fabre", saved.Bon.Interlocuteur);
        var drawn = Image(saved._SignatureEncoded);

        DeviceHost.Back();
        // Declining the signature hides the pad and stores a 200×80 placeholder, which differs in
        // size from a drawn signature.
        DeviceHost.Tap("chkNoSignature");
        Assert.Equal(ViewStates.Gone, View<View>("signClient").Visibility);
        DeviceHost.Tap("btValider");
        var placeholder = Image((await Visit(Users.Today))._SignatureEncoded);
        Assert.Equal((200, 80), (placeholder.Width, placeholder.Height));
        Assert.NotEqual((200, 80), (drawn.Width, drawn.Height));
    }

    [Fact]
    public async Task FinishingLocksTheVisitAndItsMileageCanStillBeCorrected()
    {
        await OpenSigner();
        DeviceHost.Sign("signClient");
        DeviceHost.Tap("btValider");
        DeviceHost.Type("iEmail", " compta@imprimerie-vieuxport.example ");
        DeviceHost.Tap("btValider");

        // Finishing clears the back stack down to the list.
        Assert.IsType<MainActivity>(Assert.Single(DeviceHost.Stack));
        var saved = await Visit(Users.Today);
        // Finishing copies the pending signature into SignatureEncoded, which locks the visit.
        Assert.Equal(saved._SignatureEncoded, saved.SignatureEncoded);
        Assert.Equal("compta@imprimerie-vieuxport.example", saved.Bon.EmailClient);
        Assert.Equal(ViewStates.Visible, View<ImageView>("icoLocked#1").Visibility);

        DeviceHost.Pick("lstInters", 1);
        // A locked visit hides validation and disables its fields, but its mileage can still be
        // corrected through btSaveKm, which confirms with a dialog.
        Assert.Equal(ViewStates.Gone, View<Button>("btValider").Visibility);
        Assert.False(View<EditText>("iContactClient").Enabled);
        DeviceHost.Type("iKm", "57");
        DeviceHost.Tap("btSaveKm");
        Assert.Equal("Mise à jour des kilomètres", Assert.Single(DeviceHost.Dialogs).Title);
        Assert.Equal(57, (await Visit(Users.Today)).Km);
    }
}
