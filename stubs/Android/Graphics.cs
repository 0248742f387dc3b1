// Stand-in for Android.Graphics (Color, Bitmap, BitmapFactory). A Bitmap holds a real image
// (SkiaSharp), so PNG encoding and decoding are real.
using System;
using System.IO;
using Android.Host;
using SkiaSharp;

namespace Android.Graphics;

/// <summary>Compares by value: ==, like Android.Graphics.Color.</summary>
public readonly record struct Color(byte R, byte G, byte B, byte A = 255)
{
    public static Color White => Rgb(255, 255, 255);
    public static Color Black => Rgb(0, 0, 0);
    public static Color LightGray => Rgb(211, 211, 211);
    public static Color DarkSeaGreen => Rgb(143, 188, 143);
    public static Color WhiteSmoke => Rgb(245, 245, 245);
    public static Color Rgb(int red, int green, int blue) => new((byte)red, (byte)green, (byte)blue);

    /// <summary>"#rrggbb" or "#aarrggbb".</summary>
    public static Color ParseColor(string colorString)
    {
        if (colorString is not ['#', .. var s] || (s.Length != 6 && s.Length != 8)) throw new ArgumentException("Unknown color: " + colorString);
        uint v = Convert.ToUInt32(s, 16);
        return new((byte)(v >> 16), (byte)(v >> 8), (byte)v, s.Length == 8 ? (byte)(v >> 24) : (byte)255);
    }
}

public sealed class Bitmap
{
    internal readonly SKBitmap Image;
    internal Bitmap(SKBitmap image) { Image = image; }

    public int Width => Image.Width;
    public int Height => Image.Height;

    public enum CompressFormat { Png }

    /// <summary>Writes a real PNG (lossless: quality is ignored).</summary>
    public bool Compress(CompressFormat format, int quality, Stream stream)
    {
        using var data = Image.Encode(SKEncodedImageFormat.Png, quality);
        data.SaveTo(stream);
        return true;
    }
}

public static class BitmapFactory
{
    /// <summary>Null when the bytes are not an image, as on Android.</summary>
    public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
    {
        using var codec = SKCodec.Create(SKData.CreateCopy(new ReadOnlySpan<byte>(data, offset, length)));
        return codec == null ? null : Wrap(SKBitmap.Decode(codec));
    }

    /// <summary>Loads Resources/drawable/NAME.png for a Resource.Drawable id.</summary>
    public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id)
    {
        var name = AppRes.Name("Drawable", id) ?? throw new InvalidOperationException($"NotFoundException: no drawable with id {id}");
        return Wrap(SKBitmap.Decode(Path.Combine(AppRes.Dir, "drawable", name + ".png")));
    }

    static Bitmap Wrap(SKBitmap image) => image == null ? null : new Bitmap(image);
}
