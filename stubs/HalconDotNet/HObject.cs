// Stand-in for HALCON's HalconDotNet, written for this project from its callers; not the real library.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;

namespace HalconDotNet;

internal enum ObjKind { None, Image, Region, Xld }

// Any iconic object: an image (grey pixels + domain), a region or XLD contours.
[Serializable]
public class HObject : IDisposable
{
    internal ObjKind Kind;
    internal int Width, Height;
    internal byte[] Pixels;
    internal List<int> Runs;           // region pixels or an image's domain: (row, col1, col2) sorted by row, then column
    internal List<double[]> Contours;  // XLD contours, each as row0, col0, row1, col1, ...
    [NonSerialized] Bitmap bitmap;

    public bool IsInitialized() => Kind != ObjKind.None;
    /// <summary>
    /// In this stub an image or region object always holds one object, so this gives 1 for them. In
    /// HALCON an HObject is a tuple that can hold many objects, and CountObj counts them all.
    /// </summary>
    public int CountObj() => Kind == ObjKind.Xld ? Contours.Count : Kind == ObjKind.None ? 0 : 1;
    public void Dispose() => (Kind, Pixels, Runs, Contours, bitmap) = (ObjKind.None, null, null, null, null);

    internal List<int> RegionRuns => Need(ObjKind.Region).Runs;

    internal HObject Need(ObjKind kind) => Kind == kind ? this
        : throw new HalconException(Kind == ObjKind.None ? "object is not initialized" : $"{kind} object expected");

    internal void SetImage(int width, int height, byte[] pixels, List<int> domain)
    {
        Dispose();
        (Kind, Width, Height, Pixels, Runs) = (ObjKind.Image, width, height, pixels, domain);
    }
    internal void SetRegion(List<int> runs) { Dispose(); (Kind, Runs) = (ObjKind.Region, runs); }
    internal void SetXld(List<double[]> contours) { Dispose(); (Kind, Contours) = (ObjKind.Xld, contours); }

    // Bilinear grey value; the point must lie inside the image.
    internal double Grey(double row, double col)
    {
        int r0 = (int)row, c0 = (int)col, r1 = Math.Min(r0 + 1, Height - 1), c1 = Math.Min(c0 + 1, Width - 1);
        double fr = row - r0, fc = col - c0;
        return (Pixels[r0 * Width + c0] * (1 - fc) + Pixels[r0 * Width + c1] * fc) * (1 - fr)
             + (Pixels[r1 * Width + c0] * (1 - fc) + Pixels[r1 * Width + c1] * fc) * fr;
    }

    internal bool[] DomainMask()
    {
        var mask = new bool[Width * Height];
        for (int i = 0; i < Runs.Count; i += 3)
            for (int c = Runs[i + 1]; c <= Runs[i + 2]; c++) mask[Runs[i] * Width + c] = true;
        return mask;
    }

    internal Bitmap ToBitmap()
    {
        if (bitmap == null)
        {
            bitmap = new Bitmap(Width, Height, PixelFormat.Format32bppArgb);
            CopyPixels(bitmap, Pixels.Select(v => unchecked((int)0xFF000000) | v * 0x010101).ToArray(), ImageLockMode.WriteOnly);
        }
        return bitmap;
    }

    // Copies ARGB pixels between a bitmap and an array; mode gives the direction.
    internal static void CopyPixels(Bitmap bmp, int[] argb, ImageLockMode mode)
    {
        var data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), mode, PixelFormat.Format32bppArgb);
        if (mode == ImageLockMode.ReadOnly) Marshal.Copy(data.Scan0, argb, 0, argb.Length);
        else Marshal.Copy(argb, 0, data.Scan0, argb.Length);
        bmp.UnlockBits(data);
    }
}

[Serializable]
public class HImage : HObject
{
    public HImage() { }

    /// <summary>
    /// This stub reads only formats that System.Drawing.Bitmap opens and converts every file to one
    /// grey channel. HALCON's read_image keeps the three channels of a colour image.
    /// </summary>
    public HImage(string fileName)
    {
        using (var bmp = new Bitmap(fileName))
        {
            var argb = new int[bmp.Width * bmp.Height];
            CopyPixels(bmp, argb, ImageLockMode.ReadOnly);
            var grey = argb.Select(v => (byte)(((v >> 16 & 255) * 299 + (v >> 8 & 255) * 587 + (v & 255) * 114) / 1000)).ToArray();
            SetImage(bmp.Width, bmp.Height, grey, HRegion.Rect(0, 0, bmp.Height - 1, bmp.Width - 1));
        }
    }

    public void GetImageSize(out HTuple width, out HTuple height) => (width, height) = (Need(ObjKind.Image).Width, Height);
    public HImage ReduceDomain(HRegion region) => Reduce(this, region);

    internal static HImage Reduce(HObject image, HObject region)
    {
        var full = HRegion.Rect(0, 0, image.Need(ObjKind.Image).Height - 1, image.Width - 1);
        var result = new HImage();
        result.SetImage(image.Width, image.Height, image.Pixels, HRegion.Combine(region.RegionRuns, full, (a, b) => a && b));
        return result;
    }
}

[Serializable]
public class HRegion : HObject
{
    public HRegion() { }
    public HRegion(HRegion region) => SetRegion(new List<int>(region.RegionRuns));
    internal HRegion(List<int> runs) => SetRegion(runs);

    public void GenRectangle1(HTuple row1, HTuple col1, HTuple row2, HTuple col2) => SetRegion(Rect(row1, col1, row2, col2));
    /// <summary>
    /// Here this makes an initialized empty region that CountObj counts as 1. HALCON's GenEmptyObj
    /// makes an object tuple with no objects, which CountObj counts as 0.
    /// </summary>
    public void GenEmptyObj() => SetRegion(new List<int>());

    public void GenCircle(HTuple row, HTuple col, HTuple radius)
    {
        double r0 = row, c0 = col, rad = radius;
        var runs = new List<int>();
        for (int r = (int)Math.Ceiling(r0 - rad); r <= r0 + rad; r++)
        {
            double half = Math.Sqrt(rad * rad - (r - r0) * (r - r0));
            int cs = (int)Math.Ceiling(c0 - half), ce = (int)Math.Floor(c0 + half);
            if (ce >= cs) runs.AddRange(new[] { r, cs, ce });
        }
        SetRegion(runs);
    }

    public HRegion Union2(HRegion region) => new HRegion(Combine(RegionRuns, region.RegionRuns, (a, b) => a || b));
    public HRegion Difference(HRegion region) => Subtract(this, region);
    internal static HRegion Subtract(HObject region, HObject sub) => new HRegion(Combine(region.RegionRuns, sub.RegionRuns, (a, b) => a && !b));

    // Pixel count, or an empty tuple for an empty region.
    public HTuple Area => AreaCenter(out _, out _) is var area && area.D > 0 ? area : new HTuple();

    public HTuple AreaCenter(out HTuple row, out HTuple col)
    {
        var runs = RegionRuns;
        double area = 0, sumRow = 0, sumCol = 0;
        for (int i = 0; i < runs.Count; i += 3)
        {
            int n = runs[i + 2] - runs[i + 1] + 1;
            area += n;
            sumRow += (double)runs[i] * n;
            sumCol += (runs[i + 1] + runs[i + 2]) * n / 2.0;
        }
        (row, col) = area > 0 ? (sumRow / area, sumCol / area) : (0, 0);
        return area;
    }

    // Maps every pixel centre and rounds it to the nearest pixel.
    public HRegion AffineTransRegion(HHomMat2D homMat2D, string interpolate)
    {
        // The interpolate argument is ignored, and each pixel is mapped on its own, so scaling up
        // leaves gaps. HALCON uses the argument and transforms the region as a whole, giving a
        // filled result.
        var runs = RegionRuns;
        var points = new List<int>();
        for (int i = 0; i < runs.Count; i += 3)
            for (int c = runs[i + 1]; c <= runs[i + 2]; c++)
            {
                var p = HHomMat2D.Apply(homMat2D.Matrix, runs[i], c);
                int col = (int)Math.Round(p[1]);
                points.AddRange(new[] { (int)Math.Round(p[0]), col, col });
            }
        return new HRegion(Combine(points, new List<int>(), (a, _) => a));
    }

    internal static List<int> Rect(double row1, double col1, double row2, double col2)
    {
        int r1 = (int)Math.Round(row1), c1 = (int)Math.Round(col1), c2 = (int)Math.Round(col2);
        return c2 < c1 ? new List<int>() : Enumerable.Range(r1, Math.Max(0, (int)Math.Round(row2) - r1 + 1)).SelectMany(r => new[] { r, c1, c2 }).ToList();
    }

    // Combines two run lists row by row, keeping the columns where keep(inA, inB) holds.
    internal static List<int> Combine(List<int> a, List<int> b, Func<bool, bool, bool> keep)
    {
        var rows = new SortedDictionary<int, List<(int Col, int InA, int InB)>>();
        void AddEvents(List<int> runs, int inA, int inB)
        {
            for (int i = 0; i < runs.Count; i += 3)
            {
                if (!rows.TryGetValue(runs[i], out var events)) rows[runs[i]] = events = new List<(int, int, int)>();
                events.Add((runs[i + 1], inA, inB));
                events.Add((runs[i + 2] + 1, -inA, -inB));
            }
        }
        AddEvents(a, 1, 0);
        AddEvents(b, 0, 1);
        var result = new List<int>();
        foreach (var row in rows)
        {
            var events = row.Value;
            events.Sort((x, y) => x.Col.CompareTo(y.Col));
            int countA = 0, countB = 0, start = 0;
            bool inside = false;
            for (int i = 0; i < events.Count;)
            {
                int col = events[i].Col;
                for (; i < events.Count && events[i].Col == col; i++) (countA, countB) = (countA + events[i].InA, countB + events[i].InB);
                bool now = keep(countA > 0, countB > 0);
                if (now && !inside) start = col;
                if (!now && inside) result.AddRange(new[] { row.Key, start, col - 1 });
                inside = now;
            }
        }
        return result;
    }
}

[Serializable]
public class HXLD : HObject
{
    public HXLD() { }
    public HXLD(HObject obj) => SetXld(new List<double[]>(obj.Need(ObjKind.Xld).Contours));
    internal HXLD(List<double[]> contours) => SetXld(contours);
}

[Serializable]
public class HXLDCont : HXLD
{
    public HXLDCont() { }
    internal HXLDCont(List<double[]> contours) : base(contours) { }

    // One cross contour per point (top, bottom, centre, left, right), replacing the contents.
    public void GenCrossContourXld(HTuple row, HTuple col, HTuple size, HTuple angle)
    {
        var crosses = new List<double[]>();
        for (int i = 0; i < row.Length; i++)
        {
            double r = row.At(i), c = col.At(i), half = size.At(size.Length == 1 ? 0 : i) / 2, a = angle.At(angle.Length == 1 ? 0 : i);
            double ur = -Math.Sin(a) * half, uc = Math.Cos(a) * half;   // arm along the angle; the other arm is it turned +90 degrees
            crosses.Add(new[] { r - uc, c + ur, r + uc, c - ur, r, c, r - ur, c - uc, r + ur, c + uc });
        }
        SetXld(crosses);
    }
}
