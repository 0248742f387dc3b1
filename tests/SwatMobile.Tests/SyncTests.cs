using Android.Host;
using Android.Widget;
using SQLite;
using SwatMobile.Droid;
using SwatMobile.Droid.Repos;
using Xamarin.Essentials;
using Xunit;

namespace SwatMobile.Tests;

/// <summary>
/// Pairing and the sync rules, against the server stand-in.
/// </summary>
public class SyncTests : AppTest
{
    [Fact]
    public async Task PairingSavesTheSessionAndRunsTheFirstSync()
    {
        StartServer();
        DeviceHost.LaunchMainLauncher(typeof(SplashActivity).Assembly);
        Assert.IsType<AssociateActivity>(DeviceHost.Top);
        Assert.Equal(ServerUrl, View<Spinner>("lstServeur").SelectedItem.ToString());

        DeviceHost.Type("iUsername", Users.Login);
        DeviceHost.Type("iPassword", "mauvais");
        DeviceHost.Tap("btAssocier");
        Assert.Equal("Erreur d'enregistrement", Assert.Single(DeviceHost.Dialogs).Title);
        DeviceHost.Press("Ok");
        Assert.Equal("Echec de l'enregistrement", Text("lblAssociateInfo"));
        Assert.True(View<Button>("btAssocier").Enabled && View<EditText>("iPassword").Enabled);

        DeviceHost.Type("iPassword", Users.Password);
        DeviceHost.Tap("btAssocier");
        Assert.IsType<MainActivity>(DeviceHost.Top);
        Assert.Equal(3, View<Android.Support.V7.Widget.RecyclerView>("lstInters").GetAdapter().ItemCount);
        Assert.Equal(Users.FullName, SyncSession.Session.FullName);
        Assert.True(File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "swat-mobile.session")));
        Assert.Equal((3, 4, 6, 5), (await DatasRepo.InterCount(), await DatasRepo.CustomerCount(), await DatasRepo.ContactCount(), DatasRepo.MaterielGetAll().Length));
    }

    /// <summary>
    /// Two tablets of the same technician, both paired; the second one is in use.
    /// </summary>
    async Task PairTwoTablets()
    {
        await Pair();
        // UseDevice clears the app's session, so this second Pair registers the second data folder
        // as a tablet of its own for the same user.
        UseDevice("tablette2");
        await Pair();
    }

    /// <summary>
    /// Tablet 2's edit reaches tablet 1 under the same UID. Its deletion removes the row there: the
    /// count drops from 3 to 2, whereas a local deletion keeps the row counted.
    /// </summary>
    [Fact]
    public async Task EditsAndDeletionsReachAnotherDeviceOfTheSameUser()
    {
        await PairTwoTablets();
        var edited = await Visit(Users.Today);
        edited.Subject = "Panne imprimante (toner)";
        await DatasRepo.InterSave(edited);
        await DatasRepo.InterDelete(await Visit(Users.Tomorrow));
        await SyncSession.Sync(true);

        UseDevice("tablette1");
        await SyncSession.Sync(true);
        Assert.Equal(edited.UID, (await Visit("Panne imprimante (toner)")).UID);
        Assert.DoesNotContain(await DatasRepo.InterGetAll(), i => i.Subject == Users.Tomorrow);
        Assert.Equal(2, await DatasRepo.InterCount());
    }

    /// <summary>
    /// Tablet 2's save is older than tablet 1's, yet it reaches the server last. Tablet 1 still
    /// keeps its own subject and does not take that e-mail. Once tablet 2 saves again, later than
    /// tablet 1, its subject, start time and e-mail all replace tablet 1's.
    /// </summary>
    [Fact]
    public async Task OnlyANewerServerCopyChangesSubjectTimeAndEmail()
    {
        await PairTwoTablets();
        var older = await Visit(Users.Today);
        older.Subject = "Sujet de la tablette 2";
        older.ContactEmail = "tablette2@example.org";
        older.Contact = "Mme Lucie Fabre";
        await DatasRepo.InterSave(older);

        UseDevice("tablette1");
        var mine = await Visit(Users.Today);
        mine.Subject = "Sujet de la tablette 1";
        await DatasRepo.InterSave(mine);
        await SyncSession.Sync(true);
        UseDevice("tablette2");
        await SyncSession.Sync(true);
        UseDevice("tablette1");
        await SyncSession.Sync(true);
        mine = await DatasRepo.InterById(mine.Id);
        Assert.Equal(("Sujet de la tablette 1", "Mme Lucie Fabre"), (mine.Subject, mine.Contact));
        Assert.NotEqual("tablette2@example.org", mine.ContactEmail);

        UseDevice("tablette2");
        var newer = await Visit("Sujet de la tablette 2");
        newer.Subject = "Sujet final";
        newer.StartTime = newer.StartTime.AddHours(2);
        await DatasRepo.InterSave(newer);
        await SyncSession.Sync(true);
        UseDevice("tablette1");
        await SyncSession.Sync(true);
        mine = await DatasRepo.InterById(mine.Id);
        Assert.Equal(("Sujet final", newer.StartTime, "tablette2@example.org"), (mine.Subject, mine.StartTime, mine.ContactEmail));
    }

    /// <summary>
    /// Tablet 1 stores a signature and syncs; tablet 2 then deletes the visit and syncs, but tablet
    /// 1's next sync keeps the visit and its signature.
    /// </summary>
    [Fact]
    public async Task ALocallySignedVisitIsNeverOverwritten()
    {
        await PairTwoTablets();
        UseDevice("tablette1");
        var signed = await Visit(Users.Today);
        signed.SignatureEncoded = signed._SignatureEncoded = "c2lnbmF0dXJl";
        await DatasRepo.InterSave(signed);
        await SyncSession.Sync(true);

        UseDevice("tablette2");
        await DatasRepo.InterDelete(await Visit(Users.Today));
        await SyncSession.Sync(true);
        UseDevice("tablette1");
        await SyncSession.Sync(true);
        Assert.Equal("c2lnbmF0dXJl", (await Visit(Users.Today)).SignatureEncoded);
    }

    /// <summary>
    /// With the hash the app already holds, the reply carries no products, so the single row
    /// written straight into the table stays. Once the session holds another hash, the 5 products
    /// replace it and the new hash is saved.
    /// </summary>
    [Fact]
    public async Task TheCatalogueIsReplacedOnlyWhenItsHashChanges()
    {
        await Pair();
        using (var db = new SQLiteConnection(DatasRepo.DbFilePath))
        {
            db.DeleteAll<MaterielRef>();
            db.Insert(new MaterielRef { Ref = "LOCAL", Label = "Pièce locale" });
        }
        await SyncSession.Sync(true);
        Assert.Equal("LOCAL", Assert.Single(DatasRepo.MaterielGetAll()).Ref);

        SyncSession.Session.ProductsHash = "ancien";
        await SyncSession.Sync(true);
        Assert.Equal(5, DatasRepo.MaterielGetAll().Length);
        Assert.NotEqual("ancien", SyncSession.Session.ProductsHash);
    }

    [Fact]
    public async Task ARefusedKeySendsTheDeviceBackToPairing()
    {
        await Pair();
        DeviceHost.Launch(typeof(MainActivity));
        // The same serial paired again elsewhere: the server forgets the key this device holds.
        await new Connector(ServerUrl).Register(new Connector.RegistrationRequest { user = Users.Login, password = Users.Password, device_serial = Helpers.GetDeviceId() });

        // The menu's sync is not awaited here, so WaitUntil polls until the pairing screen is on
        // top; by then the refused signature has set the error text and dropped the session.
        DeviceHost.Menu("action_sync");
        DeviceHost.WaitUntil(() => DeviceHost.Top is AssociateActivity);
        Assert.Equal("La tablette n'est pas autorisée", SyncSession.SyncError);
        Assert.Equal(SyncSessionState.NoSession, SyncSession.State);
        Assert.Null(SyncSession.Session);
    }

    [Fact]
    public async Task WithoutNetworkNothingIsSynced()
    {
        await Pair();
        Connectivity.NetworkAccess = NetworkAccess.None;
        await SyncSession.Sync(true);
        Assert.Equal(SyncSessionState.NoSync, SyncSession.State);
    }

    /// <summary>
    /// Register alone stores the session without syncing. The visit added afterwards is not sent by
    /// the first sync, since a second tablet of the same user then sees only the server's 3 visits.
    /// </summary>
    [Fact]
    public async Task TheFirstSyncUploadsNothing()
    {
        StartServer();
        DatasRepo.InitDb();
        await SyncSession.Register(Helpers.GetDeviceId(), Users.Login, Users.Password, ServerUrl);
        await DatasRepo.InterAddNew(new Inter { StartTime = DateTime.Today, Subject = "Créée avant la première synchro" });
        await SyncSession.Sync(true);

        UseDevice("tablette2");
        await Pair();
        Assert.Equal(3, await DatasRepo.InterCount());
    }
}
