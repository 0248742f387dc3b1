/*
 * Checks the visit list after pairing. One visit is marked signed by giving it the session
 * signature and a report, then the list is launched. Picking an unsigned visit opens the detail
 * screen, while picking a signed one opens the signing screen.
 */
using Android.Host;
using Android.Views;
using Android.Widget;
using SwatMobile.Droid;
using SwatMobile.Droid.Repos;
using Xunit;

namespace SwatMobile.Tests;

public class VisitListTests : AppTest
{
    [Fact]
    public async Task TheListShowsTheVisitsAndOpensEachOnItsScreen()
    {
        await Pair();
        var signed = await Visit("Remplacement de l'onduleur");
        signed.SignatureEncoded = SyncSession.Session.SignatureEncoded;
        signed.Bon = new BonInter { Interlocuteur = "Mme Hélène Moreau" };
        await DatasRepo.InterSave(signed);
        DeviceHost.Launch(typeof(MainActivity));

        // Rows follow the start time: three days ago, today, tomorrow.
        Assert.Equal(Inter.DayShorts[(int)DateTime.Today.DayOfWeek], Text("iJour#1"));
        Assert.Equal(("14:00", "Imprimerie du Vieux Port", Users.Today), (Text("iHeure#1"), Text("iClient#1"), Text("iSubject#1")));
        // Row 0, the signed visit from three days ago, shows the lock icon.
        Assert.Equal(ViewStates.Visible, View<ImageView>("icoLocked#0").Visibility);

        DeviceHost.Pick("lstInters", 1);
        Assert.Equal(Users.Today, Assert.IsType<InterDetailActivity>(DeviceHost.Top).TheInter.Subject);
        DeviceHost.Back();
        DeviceHost.Pick("lstInters", 0);
        Assert.Equal(signed.Id, Assert.IsType<InterSignerActivity>(DeviceHost.Top).TheInter.Id);
    }
}
