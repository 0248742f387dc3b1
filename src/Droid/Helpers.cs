/*
 * Collects small helpers used across the Android app. They clean a postal address before it is
 * shown, convert signature bitmaps to and from base64 PNG text, convert between hex strings and
 * bytes, and read the device's Bluetooth name and a device identifier. HelperExts only exposes
 * some of these static Helpers methods as extension methods.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Android.Views;
using Android.Widget;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Graphics;
using Android.Provider;
using System.Text.RegularExpressions;

namespace SwatMobile.Droid
{
    public static class HelperExts
    {
        /// <summary>
        /// The three replacements run in order. Removing postal box and CEDEX codes can leave a
        /// line empty, and the second pass then collapses that line.
        /// </summary>
        public static string AddressClean(this string addr)
        {   // remove BP1234 CS34567 CEDEX 5
            // The number after a code is optional, so both "CEDEX 5" and a bare "CEDEX" are
            // removed.
            addr = System.Text.RegularExpressions.Regex.Replace(
                addr,
                @"(CS|BP|CEDEX)(\s+[0-9]+)?",
                ""
                );
            // remove empty lines
            addr = System.Text.RegularExpressions.Regex.Replace(
                addr,
                @"(\r?\n){2,}",
                @"$1"
                ).Trim();

            // fix digits mistake -> 4444 4 Rue des ananas (a five-digit postal code stays as it is)
            addr = System.Text.RegularExpressions.Regex.Replace(
                addr,
                @"([0-9]{4}) [1-9]\b",
                @"${1}0"
                );
            // Worked example: "4444 4 Rue" matches ([0-9]{4}) [1-9] with group 1 = "4444", and the
            // replacement "${1}0" turns it into "44440 Rue". The space and the lone digit are
            // replaced by a 0.
            return addr;
        }
        public static Android.Graphics.Bitmap Base64StringToBitmap(this string str)
        {
            return Helpers.Base64StringToSignatureBitmap(str);
        }
        public static string ToBase64String(this Android.Graphics.Bitmap img)
        {
            return Helpers.SignatureBitmapToBase64(img);
        }
        public static byte[] Hex2Bin(this string hexstr)
        {
            return Helpers.Hex2Bin(hexstr);
        }
        public static string Bin2Hex(this byte[] datas)
        {
            return Helpers.Bin2Hex(datas);
        }
    }
    public class Helpers
    {
        public static string SignatureBitmapToBase64(Android.Graphics.Bitmap img)
        {
            using (var ms = new System.IO.MemoryStream())
            {
                // PNG is lossless, so Android ignores the quality argument of 0 for this format.
                img.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 0, ms);
                return Convert.ToBase64String(ms.ToArray());
            }
        }
        /// <summary>
        /// Converts a Bitmap encoded into a string (with SignatureBitmapToBase64()) and converts it back
        /// to a Bitmap. Giving us back our signature as an image.
        /// </summary>
        /// <returns>The base64 string to signature bitmap.</returns>
        /// <param name="signature">Base64string.</param>
        public static Android.Graphics.Bitmap Base64StringToSignatureBitmap(string signature)
        {
            byte [] byteArray = Convert.FromBase64String(signature);

            // Reverses SignatureBitmapToBase64: base64 back to PNG bytes, then the bytes decoded
            // into a Bitmap.
            return Android.Graphics.BitmapFactory.DecodeByteArray(byteArray, 0, byteArray.Length);
        }
        public static string GetMachineFriendlyName()
        {
            var bluetoothAdapter = Android.Bluetooth.BluetoothAdapter.DefaultAdapter;
            // Returns the name of the device's default Bluetooth adapter.
            return bluetoothAdapter.Name;
        }

        public static byte[] Hex2Bin(string hexstr)
        {
            // Reads two characters per byte, e.g. "a1ff" gives { 0xA1, 0xFF }. Length / 2 rounds
            // down, so an odd trailing character is ignored.
            return Enumerable.Range(0, hexstr.Length / 2)
                             .Select(x => Convert.ToByte(hexstr.Substring(x * 2, 2), 16))
                             .ToArray();
        }
        public static string Bin2Hex(byte[] datas)
        {
            // Each byte becomes two lowercase hex digits, e.g. { 10, 255 } gives "0aff", so the
            // result can be read back by Hex2Bin.
            return String.Join("", datas.Select(b => b.ToString("x2")));
        }

        public static string GetDeviceId()
        { // https://developer.android.com/reference/android/os/Build.html#SERIAL
            var serial = Build.Serial;
            // When the build serial reads "unknown", the Android ID from secure settings is used
            // instead. Either value is upper-cased before it is returned.
            if (serial == "unknown")
            {
                serial = Android.Provider.Settings.Secure.GetString(global::Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
            }
            return serial.ToUpper();
        }
    }
}
