/*
 * Boots an unpaired device and launches the app: the pairing screen opens above the visit list,
 * and the database holds no visits, customers, contacts or products.
 */
using Android.Host;
using SwatMobile.Droid;
using SwatMobile.Droid.Repos;
using Xunit;

namespace SwatMobile.Tests;

public class LaunchTests : AppTest
{
    [Fact]
    public async Task AFreshDeviceOpensPairingOverTheVisitList()
    {
        DeviceHost.LaunchMainLauncher(typeof(SplashActivity).Assembly);

        Assert.Equal(new[] { typeof(MainActivity), typeof(AssociateActivity) }, DeviceHost.Stack.Select(a => a.GetType()));
        Assert.Equal((0, 0, 0, 0), (await DatasRepo.InterCount(), await DatasRepo.CustomerCount(), await DatasRepo.ContactCount(), DatasRepo.MaterielGetAll().Length));
    }
}
