// Stand-in for HALCON's HalconDotNet, written for this project from its callers; not the real library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet;

public class HalconException : Exception
{
    public HalconException(string message) : base(message) { }
}

// 2D transform [a, b, tr, c, d, tc]: row' = a*r + b*c + tr, col' = c*r + d*c + tc.
public class HHomMat2D
{
    internal double[] Matrix = { 1, 0, 0, 0, 1, 0 };

    public void VectorAngleToRigid(HTuple row1, HTuple col1, HTuple angle1, HTuple row2, HTuple col2, HTuple angle2) =>
        Matrix = Rigid(row1, col1, angle1, row2, col2, angle2);

    // Rotates about (r1, c1) by a2 - a1 (counter-clockwise on screen), then moves (r1, c1) onto (r2, c2).
    internal static double[] Rigid(double r1, double c1, double a1, double r2, double c2, double a2)
    {
        double cos = Math.Cos(a2 - a1), sin = Math.Sin(a2 - a1);
        return new[] { cos, -sin, r2 - cos * r1 + sin * c1, sin, cos, c2 - sin * r1 - cos * c1 };
    }

    internal static double[] Apply(double[] m, double row, double col) =>
        new[] { m[0] * row + m[1] * col + m[2], m[3] * row + m[4] * col + m[5] };
}

public static class HMisc
{
    // Distance from a point to the infinite line through two points.
    public static HTuple DistancePl(HTuple row, HTuple col, HTuple row1, HTuple col1, HTuple row2, HTuple col2)
    {
        double pr = row - row1, pc = col - col1, dr = row2 - row1, dc = col2 - col1, len = Math.Sqrt(dr * dr + dc * dc);
        return len > 0 ? Math.Abs(pr * dc - pc * dr) / len : Math.Sqrt(pr * pr + pc * pc);
    }
}

public static class HOperatorSet
{
    internal static bool FlushGraphic = true;
    static readonly Dictionary<int, HMetrologyModel> models = new Dictionary<int, HMetrologyModel>();
    static int nextHandle;

    public static void VectorAngleToRigid(HTuple row1, HTuple col1, HTuple angle1, HTuple row2, HTuple col2, HTuple angle2, out HTuple homMat2D) =>
        homMat2D = HHomMat2D.Rigid(row1, col1, angle1, row2, col2, angle2);

    /// <summary>
    /// Applies the matrix to the coordinates directly. HALCON's affine_trans_pixel shifts by half a
    /// pixel before and after, so that it matches affine_trans_image, and differs from this stub
    /// under rotation or scaling.
    /// </summary>
    public static void AffineTransPixel(HTuple homMat2D, HTuple row, HTuple col, out HTuple rowTrans, out HTuple colTrans)
    {
        double[] cols = col.Values();
        var points = row.Values().Select((r, i) => HHomMat2D.Apply(homMat2D.Values(), r, cols[i])).ToArray();
        (rowTrans, colTrans) = (points.Select(p => p[0]).ToArray(), points.Select(p => p[1]).ToArray());
    }

    public static void AngleLx(HTuple row1, HTuple col1, HTuple row2, HTuple col2, out HTuple angle) =>
        angle = Math.Atan2(row1.D - row2.D, col2.D - col1.D);

    // Minimum distance to the contour's segments, maximum to its points.
    public static void DistancePc(HObject contour, HTuple row, HTuple col, out HTuple distanceMin, out HTuple distanceMax)
    {
        var contours = contour.Need(ObjKind.Xld).Contours;
        if (contours.All(c => c.Length == 0)) throw new HalconException("contour is empty");
        double r = row, c = col, min = double.MaxValue, max = 0;
        double Hypot(double dr, double dc) => Math.Sqrt(dr * dr + dc * dc);
        foreach (var p in contours)
            for (int i = 0; i < p.Length; i += 2)
            {
                int j = Math.Min(i + 2, p.Length - 2);   // next point, or the same one at the end
                double sr = p[j] - p[i], sc = p[j + 1] - p[i + 1], len2 = sr * sr + sc * sc;
                double t = len2 > 0 ? Math.Max(0, Math.Min(1, ((r - p[i]) * sr + (c - p[i + 1]) * sc) / len2)) : 0;
                min = Math.Min(min, Hypot(r - p[i] - t * sr, c - p[i + 1] - t * sc));
                max = Math.Max(max, Hypot(r - p[i], c - p[i + 1]));
            }
        (distanceMin, distanceMax) = (min, max);
    }

    public static void GenContourPolygonXld(out HObject contour, HTuple row, HTuple col)
    {
        double[] rows = row.Values(), cols = col.Values();
        if (rows.Length != cols.Length) throw new HalconException("row and column counts differ");
        contour = new HXLDCont(new List<double[]> { rows.SelectMany((r, i) => new[] { r, cols[i] }).ToArray() });
    }

    public static void GenRectangle1(out HObject rectangle, HTuple row1, HTuple col1, HTuple row2, HTuple col2) =>
        rectangle = new HRegion(HRegion.Rect(row1, col1, row2, col2));

    public static void Difference(HObject region, HObject sub, out HObject regionDifference) => regionDifference = HRegion.Subtract(region, sub);
    public static void ReduceDomain(HObject image, HObject region, out HObject imageReduced) => imageReduced = HImage.Reduce(image, region);

    public static void GetImageSize(HObject image, out HTuple width, out HTuple height) =>
        (width, height) = (image.Need(ObjKind.Image).Width, image.Height);

    public static void GenCrossContourXld(out HObject cross, HTuple row, HTuple col, HTuple size, HTuple angle)
    {
        var crosses = new HXLDCont();
        crosses.GenCrossContourXld(row, col, size, angle);
        cross = crosses;
    }

    // Orthogonal least squares over the (first) contour's points; "tukey" then re-weights with Tukey's biweight
    // at clippingFactor * median|residual| / 0.6745. maxNumPoints and clippingEndPoints are not used.
    public static void FitLineContourXld(HObject contours, HTuple algorithm, HTuple maxNumPoints, HTuple clippingEndPoints, HTuple iterations,
        HTuple clippingFactor, out HTuple rowBegin, out HTuple colBegin, out HTuple rowEnd, out HTuple colEnd, out HTuple nr, out HTuple nc, out HTuple dist)
    {
        // Only the first contour is fitted. HALCON fits each input contour and returns one value
        // per contour in every output tuple.
        var p = contours.Need(ObjKind.Xld).Contours.FirstOrDefault() ?? new double[0];
        int n = p.Length / 2;
        if (n < 2) throw new HalconException("a line fit needs at least two points");
        double[] rows = p.Where((_, i) => i % 2 == 0).ToArray(), cols = p.Where((_, i) => i % 2 == 1).ToArray();
        var line = LineFit.Fit(rows, cols, null);
        for (int it = 0; algorithm.Str == "tukey" && it < iterations.D; it++)
        {
            var residuals = rows.Select((r, i) => Math.Abs(LineFit.Residual(line, r, cols[i]))).ToArray();
            var sorted = residuals.OrderBy(x => x).ToArray();
            double clip = clippingFactor.D * (sorted[(n - 1) / 2] + sorted[n / 2]) / 2 / 0.6745;
            var weights = residuals.Select(d => d < clip ? Math.Pow(1 - d * d / (clip * clip), 2) : 0).ToArray();
            if (clip <= 0 || weights.Sum() <= 0) break;
            line = LineFit.Fit(rows, cols, weights);
        }
        double[] begin = LineFit.Project(line, rows[0], cols[0]), end = LineFit.Project(line, rows[n - 1], cols[n - 1]);
        double distance = line[0] * line[2] + line[1] * line[3], sign = distance < 0 ? -1 : 1;
        (rowBegin, colBegin, rowEnd, colEnd) = (begin[0], begin[1], end[0], end[1]);
        (nr, nc, dist) = (sign * line[2], sign * line[3], sign * distance);
    }

    // Only "flush_graphic" has an effect: while it is "false" windows do not repaint.
    public static void SetSystem(HTuple name, HTuple value)
    {
        if (name.Str != "flush_graphic") return;
        FlushGraphic = value.Str != "false";
        if (FlushGraphic) HWindow.FlushPending();
    }

    public static void DispObj(HObject obj, HWindow window) => window.DispObj(obj);
    public static void DispArrow(HWindow window, HTuple row1, HTuple col1, HTuple row2, HTuple col2, HTuple size) => window.DispArrow(row1, col1, row2, col2, size);
    public static void SetColor(HWindow window, string color) => window.SetColor(color);

    public static void CreateMetrologyModel(out HTuple handle)
    {
        lock (models) { models[++nextHandle] = new HMetrologyModel(); handle = nextHandle; }
    }

    static HMetrologyModel Model(HTuple handle)
    {
        lock (models) return models.TryGetValue(handle, out var model) ? model : throw new HalconException("invalid metrology handle");
    }

    public static void SetMetrologyModelImageSize(HTuple handle, HTuple width, HTuple height) => Model(handle).SetMetrologyModelImageSize(width, height);

    public static void AddMetrologyObjectLineMeasure(HTuple handle, HTuple row1, HTuple col1, HTuple row2, HTuple col2, HTuple length1, HTuple length2,
        HTuple sigma, HTuple threshold, HTuple genParamName, HTuple genParamValue, out HTuple index) =>
        index = Model(handle).AddMetrologyObjectLineMeasure(row1, col1, row2, col2, length1, length2, sigma, threshold, genParamName, genParamValue);

    public static void SetMetrologyObjectParam(HTuple handle, HTuple index, HTuple genParamName, HTuple genParamValue) =>
        Model(handle).SetMetrologyObjectParam(index, genParamName, genParamValue);

    public static void ApplyMetrologyModel(HObject image, HTuple handle) => Model(handle).Apply(image);

    public static void GetMetrologyObjectMeasures(out HObject contours, HTuple handle, HTuple index, HTuple transition, out HTuple row, out HTuple col) =>
        contours = Model(handle).GetMetrologyObjectMeasures(index, transition, out row, out col);

    public static void GetMetrologyObjectResultContour(out HObject contour, HTuple handle, HTuple index, HTuple instance, HTuple resolution) =>
        contour = Model(handle).GetMetrologyObjectResultContour(index, instance, resolution);

    public static void ClearMetrologyModel(HTuple handle)
    {
        Model(handle).ClearMetrologyModel();
        lock (models) models.Remove(handle);
    }
}
