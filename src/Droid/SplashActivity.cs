/*
 * Launcher activity: OnCreate initializes the local database, then OnResume opens MainActivity and
 * either opens the association screen, when SyncSession.Associate returns false, or starts a sync.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.OS;
using Android.Support.V7.App;
using SwatMobile.Droid.Repos;

namespace SwatMobile.Droid
{
    /// <summary>
    /// NoHistory keeps the splash off the back stack once it leaves.
    /// </summary>
    [Activity(Theme = "@style/AppTheme.Splash", MainLauncher = true, NoHistory = true, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class SplashActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            DatasRepo.InitDb();
        }

        protected override void OnResume()
        {
            base.OnResume();
            
            // Started before the association check, so MainActivity is launched in both branches.
            this.StartActivity(new Intent(Android.App.Application.Context, typeof(MainActivity)));

            if (!SyncSession.Associate())
            {
                var intent = new Intent(this, typeof(AssociateActivity));
                StartActivity(intent);
            }
            else
            {
                // Runs only when Associate succeeded.
                SyncSession.Sync(true);
            }
        }
    }
}
