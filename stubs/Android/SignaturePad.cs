// Stand-in for Xamarin.Controls' SignaturePadView (the SignaturePad component): it keeps the strokes
// drawn on it (points on a 400x200 pad) and renders them into a real Bitmap with SkiaSharp.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using SkiaSharp;

namespace Xamarin.Controls;

public class SignaturePadView : View
{
    const int PadWidth = 400, PadHeight = 200, Margin = 10;
    readonly List<(float x, float y)[]> strokes = new();

    public SignaturePadView(Context context) : base(context) { }

    public event EventHandler StrokeCompleted;
    public event EventHandler Cleared;
    public bool IsBlank => strokes.Count == 0;
    internal int StrokeCount => strokes.Count;

    /// <summary>What a finger drawing a line does: the stroke is kept, then StrokeCompleted.</summary>
    public void AddStroke(IEnumerable<(float x, float y)> points)
    {
        var p = points.ToArray();
        if (p.Length == 0) throw new ArgumentException("A stroke needs at least one point");
        strokes.Add(p);
        StrokeCompleted?.Invoke(this, EventArgs.Empty);
    }

    public void Clear() { strokes.Clear(); Cleared?.Invoke(this, EventArgs.Empty); }

    /// <summary>Black strokes on white; null when blank (as SignaturePad does). Cropped to the
    /// strokes' bounds plus a margin when shouldCrop, else the whole pad.</summary>
    public Bitmap GetImage(bool shouldCrop, bool keepAspectRatio)
    {
        if (IsBlank) return null;
        var all = strokes.SelectMany(s => s).ToArray();
        var area = shouldCrop
            ? new SKRect(all.Min(p => p.x) - Margin, all.Min(p => p.y) - Margin, all.Max(p => p.x) + Margin, all.Max(p => p.y) + Margin)
            : new SKRect(0, 0, PadWidth, PadHeight);
        var image = new SKBitmap((int)Math.Ceiling(area.Width), (int)Math.Ceiling(area.Height));
        using (var canvas = new SKCanvas(image))
        using (var paint = new SKPaint { Color = SKColors.Black, StrokeWidth = 2, Style = SKPaintStyle.Stroke, IsAntialias = true, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round })
        {
            canvas.Clear(SKColors.White);
            canvas.Translate(-area.Left, -area.Top);
            foreach (var s in strokes)
            {
                using var path = new SKPath();
                path.MoveTo(s[0].x, s[0].y);
                foreach (var p in s.Skip(1)) path.LineTo(p.x, p.y);
                if (s.Length == 1) canvas.DrawPoint(s[0].x, s[0].y, paint);
                else canvas.DrawPath(path, paint);
            }
        }
        return new Bitmap(image);
    }
}
