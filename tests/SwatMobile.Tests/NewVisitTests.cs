/*
 * After pairing, opens the new-visit flow from the visit list's menu, finds a customer by search,
 * picks a contact and types a subject, then checks that btSuivant creates and shows a visit for
 * the paired technician.
 */
using Android.Host;
using Android.Widget;
using SwatMobile.Droid;
using Xunit;

namespace SwatMobile.Tests;

public class NewVisitTests : AppTest
{
    [Fact]
    public async Task ANewVisitStartsFromACustomerSearch()
    {
        await Pair();
        DeviceHost.Launch(typeof(MainActivity));
        DeviceHost.Menu("action_new_inter");
        DeviceHost.Type("iRecherche", " vieux PORT ");
        // The search trims the query and ignores case, and the list fills only after a delay that
        // WaitUntil waits out; a blank query empties it rather than listing every customer.
        DeviceHost.WaitUntil(() => View<ListView>("lstClients").Adapter?.Count == 1);
        DeviceHost.Type("iRecherche", " ");
        DeviceHost.WaitUntil(() => View<ListView>("lstClients").Adapter.Count == 0);
        DeviceHost.Type("iRecherche", "ivp");
        DeviceHost.WaitUntil(() => View<ListView>("lstClients").Adapter.Count == 1);
        DeviceHost.Pick("lstClients", 0);

        var btSuivant = View<Button>("btSuivant");
        DeviceHost.Pick("lstContacts", 1);
        Assert.Equal(("Karim", "Benali"), (Text("iPrenom"), Text("iNom")));
        Assert.False(btSuivant.Enabled);
        DeviceHost.Type("iObjet", "Bourrage papier");
        Assert.True(btSuivant.Enabled);
        // Each required field set to a single space disables btSuivant again, so blank text counts
        // as missing; the typed value is put back before the next field.
        foreach (var field in new[] { "iPrenom", "iNom", "iObjet" })
        {
            var typed = Text(field);
            DeviceHost.Type(field, " ");
            Assert.False(btSuivant.Enabled, field);
            DeviceHost.Type(field, typed);
        }

        DeviceHost.Tap("btSuivant");
        Assert.Equal(new[] { typeof(MainActivity), typeof(InterDetailActivity) }, DeviceHost.Stack.Select(a => a.GetType()));
        var created = ((InterDetailActivity)DeviceHost.Top).TheInter;
        Assert.Equal(("C0002", "Imprimerie du Vieux Port", "Karim Benali", "Bourrage papier", "T001"),
            (created.CustomerCrmId, created.Client, created.Contact, created.Subject, created.TechId));
        Assert.InRange(created.StartTime, DateTime.Now.AddMinutes(-2), DateTime.Now);
    }
}
