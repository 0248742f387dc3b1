// Stand-in for small Mono.Android pieces: Java.Lang.Object/Boolean, Android.Net.Uri,
// Android.Provider.Settings.Secure, Android.Bluetooth, Android.Runtime, Android.Content.PM/Res,
// Android.Text's AfterTextChangedEventArgs, the framework ids of Android.Resource, and
// Xamarin.Essentials' Connectivity.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Android.Host;

namespace Java.Lang
{
    public class Object { }

    public sealed class Boolean : Object
    {
        public static readonly Boolean True = new Boolean();
        Boolean() { }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager { public static void UpdateIdValues() { } }
}

namespace Android
{
    /// <summary>Framework resource ids (android.R).</summary>
    public static class Resource
    {
        public static class Id { public const int Home = 16908332; }
        public static class Layout
        {
            public const int SimpleListItem1 = 17367043;
            public const int SimpleSpinnerDropDownItem = 17367049;
            public const int SimpleDropDownItem1Line = 17367050;
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Portrait = 1 }
}

namespace Android.Content.Res
{
    public sealed class Resources { internal Resources() { } }
}

namespace Android.Text
{
    public class AfterTextChangedEventArgs : EventArgs { internal AfterTextChangedEventArgs() { } }
}

namespace Android.Net
{
    public sealed class Uri
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);

        /// <summary>Percent-encodes the UTF-8 bytes of s, but for letters, digits, _-!.~'()* and the
        /// characters in allow.</summary>
        public static string Encode(string s, string allow) => string.Concat(System.Text.Encoding.UTF8.GetBytes(s).Select(b =>
            b < 128 && (char.IsAsciiLetterOrDigit((char)b) || ("_-!.~'()*" + allow).Contains((char)b)) ? ((char)b).ToString() : "%" + b.ToString("X2")));
        public override string ToString() => text;
    }
}

namespace Android.Bluetooth
{
    public sealed class BluetoothAdapter
    {
        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();
        /// <summary>
        /// A fixed name in this stub; Android returns the Bluetooth name set on the device.
        /// </summary>
        public string Name => "Android";
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";
            static readonly object gate = new object();

            /// <summary>ANDROID_ID: 16 hex digits made once per device data folder and kept there.</summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                // Only android_id gives a value here; any other name gives null, whereas Android
                // returns the stored value of that secure setting.
                if (name != AndroidId) return null;
                var file = Path.Combine(DeviceHost.DataDir ?? throw new InvalidOperationException("Boot the device first"), ".android_id");
                lock (gate)
                {
                    if (!File.Exists(file))
                        File.WriteAllText(file, Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant());
                    return File.ReadAllText(file).Trim();
                }
            }
        }
    }
}

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public static class Connectivity
    {
        /// <summary>Internet unless a test says otherwise (Boot resets it).</summary>
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }
}
