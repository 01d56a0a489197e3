// Stand-in for HALCON's HalconDotNet, written for this project from its callers; not the real library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet;

// Metrology model of line objects, each measured with a row of calipers.
public class HMetrologyModel
{
    class LineObject
    {
        public double Row1, Col1, Row2, Col2, Length1, Length2, Sigma, Threshold, MinScore = 0.7;
        /// <summary>
        /// This stays at 10 unless num_measures is set. HALCON by default derives the number of
        /// calipers from measure_distance, the spacing of calipers along the line.
        /// </summary>
        public int NumMeasures = 10;
        public string Transition = "all", Select = "all";
        public List<double[]>[] Edges;   // per caliper: row, col, derivative amplitude
        public double[] Result;          // begin row, begin col, end row, end col

        // Point of caliper k, s along the measuring direction (the line's turned +90 degrees) and t along the line.
        public double[] Point(int k, double s, double t)
        {
            double f = NumMeasures == 1 ? 0.5 : k / (NumMeasures - 1.0), dr = Row2 - Row1, dc = Col2 - Col1, len = Math.Sqrt(dr * dr + dc * dc);
            double ur = len > 0 ? dr / len : 0, uc = len > 0 ? dc / len : 1;
            return new[] { Row1 + f * dr + t * ur - s * uc, Col1 + f * dc + t * uc + s * ur };
        }

        // Averaged grey profile across the line, Gaussian smoothing, then extremes of the derivative.
        public List<double[]> Measure(HObject image, bool[] domain, int k)
        {
            int half = (int)Length1, width = (int)Length2, n = 2 * half + 1;
            var profile = new double[n];
            for (int j = 0; j < n; j++)
                for (int t = -width; t <= width; t++)
                {
                    var p = Point(k, j - half, t);
                    if (p[0] < 0 || p[1] < 0 || p[0] > image.Height - 1 || p[1] > image.Width - 1
                        || !domain[(int)Math.Round(p[0]) * image.Width + (int)Math.Round(p[1])]) return new List<double[]>();
                    profile[j] += image.Grey(p[0], p[1]) / (2 * width + 1);
                }
            int radius = Math.Max(1, (int)Math.Ceiling(3 * Sigma));
            var kernel = Enumerable.Range(-radius, 2 * radius + 1).Select(x => Math.Exp(-x * x / (2 * Sigma * Sigma))).ToArray();
            var smooth = Enumerable.Range(0, n).Select(j => Enumerable.Range(-radius, 2 * radius + 1)
                .Sum(x => profile[Math.Min(n - 1, Math.Max(0, j + x))] * kernel[x + radius]) / kernel.Sum()).ToArray();
            var deriv = new double[n];
            for (int j = 1; j < n - 1; j++) deriv[j] = (smooth[j + 1] - smooth[j - 1]) / 2;
            var edges = new List<double[]>();
            for (int j = 1; j < n - 1; j++)
            {
                double sign = Math.Sign(deriv[j]), y0 = deriv[j] * sign, left = deriv[j - 1] * sign, right = deriv[j + 1] * sign;
                if (y0 < Threshold || y0 < left || y0 <= right || Transition == "positive" && sign < 0 || Transition == "negative" && sign > 0) continue;
                double denom = left - 2 * y0 + right;   // parabola through the three values gives the subpixel position
                var p = Point(k, j - half + (denom < 0 ? Math.Max(-0.5, Math.Min(0.5, 0.5 * (left - right) / denom)) : 0), 0);
                edges.Add(new[] { p[0], p[1], deriv[j] });
            }
            return edges.Count > 1 && Select != "all" ? new List<double[]> { Select == "first" ? edges[0] : edges.Last() } : edges;
        }

        // The line most calipers agree with (candidates through pairs of edges), refitted through the agreeing edges.
        public double[] Fit()
        {
            double Dist(double[] l, double[] p) => Math.Abs(LineFit.Residual(l, p[0], p[1]));
            bool Agrees(double[] l, List<double[]> e) => e.Any(x => Dist(l, x) <= 3.5);
            int bestCount = 0;
            double[] best = null;
            // Every pair of edges from two different calipers is tried, so the result is
            // deterministic. HALCON samples edge pairs at random, controlled by its rand_seed
            // parameter.
            for (int i = 0; i < Edges.Length; i++)
                for (int j = i + 1; j < Edges.Length; j++)
                    foreach (var p in Edges[i])
                        foreach (var q in Edges[j])
                        {
                            double dr = q[0] - p[0], dc = q[1] - p[1], len = Math.Sqrt(dr * dr + dc * dc);
                            var candidate = new[] { p[0], p[1], -dc / len, dr / len };
                            int count = len > 1e-9 ? Edges.Count(e => Agrees(candidate, e)) : 0;
                            if (count > bestCount) (bestCount, best) = (count, candidate);
                        }
            if (bestCount < 2 || (double)bestCount / NumMeasures < MinScore) return null;
            var inliers = Edges.Where(e => Agrees(best, e)).Select(e => e.OrderBy(x => Dist(best, x)).First()).ToList();
            var fit = LineFit.Fit(inliers.Select(x => x[0]).ToArray(), inliers.Select(x => x[1]).ToArray(), null);
            return LineFit.Project(fit, Row1, Col1).Concat(LineFit.Project(fit, Row2, Col2)).ToArray();
        }
    }

    readonly List<LineObject> objects = new List<LineObject>();
    bool live = true;

    public void CreateMetrologyModel() { objects.Clear(); live = true; }
    public void ClearMetrologyModel() { objects.Clear(); live = false; }

    public void SetMetrologyModelImageSize(int width, int height)
    {
        // Only the arguments are checked and nothing is stored. HALCON keeps the size as that of
        // the images the model will be applied to.
        if (!live || width <= 0 || height <= 0) throw new HalconException("invalid metrology model or image size");
    }

    public int AddMetrologyObjectLineMeasure(HTuple row1, HTuple col1, HTuple row2, HTuple col2, HTuple length1, HTuple length2,
        HTuple sigma, HTuple threshold, HTuple genParamName, HTuple genParamValue)
    {
        var line = new LineObject { Row1 = row1, Col1 = col1, Row2 = row2, Col2 = col2, Sigma = sigma };
        if (line.Sigma <= 0) throw new HalconException("measure_sigma must be positive");
        Set(line, "measure_length1", length1);
        Set(line, "measure_length2", length2);
        Set(line, "measure_threshold", threshold);
        for (int i = 0; i < genParamName.Length; i++) Set(line, genParamName[i].Str, genParamValue[i]);
        Lines("all");
        objects.Add(line);
        return objects.Count - 1;
    }

    public void SetMetrologyObjectParam(HTuple index, HTuple genParamName, HTuple genParamValue)
    {
        foreach (var line in Lines(index))
            for (int i = 0; i < genParamName.Length; i++) Set(line, genParamName[i].Str, genParamValue[i]);
    }

    static void Set(LineObject line, string name, HTuple value)
    {
        string text = value.Str;
        switch (name)
        {
            case "measure_transition" when text == "positive" || text == "negative" || text == "all": line.Transition = text; break;
            case "measure_select" when text == "first" || text == "last" || text == "all": line.Select = text; break;
            case "num_measures" when value.D >= 1: line.NumMeasures = (int)value.D; break;
            case "measure_length1" when value.D >= 1: line.Length1 = value.D; break;
            case "measure_length2" when value.D >= 0: line.Length2 = value.D; break;
            case "measure_threshold" when value.D >= 0: line.Threshold = value.D; break;
            case "min_score" when value.D >= 0 && value.D <= 1: line.MinScore = value.D; break;
            // Any other name throws here, including names HALCON accepts such as measure_distance,
            // measure_interpolation, num_instances and distance_threshold.
            default: throw new HalconException($"invalid metrology parameter {name} = {value}");
        }
        (line.Edges, line.Result) = (null, null);
    }

    List<LineObject> Lines(HTuple index)
    {
        if (!live) throw new HalconException("metrology model was cleared");
        return index.Str == "all" ? objects
            : index.Values().Select(i => i >= 0 && i < objects.Count ? objects[(int)i] : throw new HalconException("invalid metrology object index")).ToList();
    }

    public void ApplyMetrologyModel(HImage image) => Apply(image);

    // Measures in the image's own coordinates; calipers that reach outside its domain find nothing.
    internal void Apply(HObject image)
    {
        var domain = image.Need(ObjKind.Image).DomainMask();
        foreach (var line in Lines("all"))
        {
            line.Edges = Enumerable.Range(0, line.NumMeasures).Select(k => line.Measure(image, domain, k)).ToArray();
            line.Result = line.Fit();
        }
    }

    // Caliper rectangles as closed contours, and every edge found with the given transition.
    public HXLDCont GetMetrologyObjectMeasures(HTuple index, HTuple transition, out HTuple row, out HTuple column)
    {
        string which = transition.Str;
        if (which != "all" && which != "positive" && which != "negative") throw new HalconException("invalid transition");
        var contours = new List<double[]>();
        var edges = new List<double[]>();
        foreach (var line in Lines(index))
            for (int k = 0; k < line.NumMeasures; k++)
            {
                contours.Add(new[] { (-1, -1), (1, -1), (1, 1), (-1, 1), (-1, -1) }
                    .SelectMany(x => line.Point(k, x.Item1 * line.Length1, x.Item2 * line.Length2)).ToArray());
                edges.AddRange(line.Edges?[k].Where(e => which == "all" || (which == "positive") == (e[2] > 0)) ?? new double[0][]);
            }
        (row, column) = (edges.Select(e => e[0]).ToArray(), edges.Select(e => e[1]).ToArray());
        return new HXLDCont(contours);
    }

    // Only result_type all_param: begin row, begin col, end row, end col of each found line.
    public HTuple GetMetrologyObjectResult(HTuple index, HTuple instance, HTuple genParamName, HTuple genParamValue) =>
        genParamName.Str == "result_type" && genParamValue.Str == "all_param"
            ? Lines(index).Where(l => l.Result != null).SelectMany(l => l.Result).ToArray()
            : throw new HalconException("only result_type all_param is supported");

    /// <summary>
    /// The instance and resolution arguments are ignored. HALCON uses them to select result
    /// instances and to set the point spacing of the contour.
    /// </summary>
    public HXLDCont GetMetrologyObjectResultContour(HTuple index, HTuple instance, double resolution) =>
        new HXLDCont(Lines(index).Where(l => l.Result != null).Select(l => (double[])l.Result.Clone()).ToList());
}

// Orthogonal least-squares line as centroid row, col and unit normal nr, nc.
internal static class LineFit
{
    internal static double[] Fit(double[] rows, double[] cols, double[] weights)
    {
        var w = weights ?? rows.Select(_ => 1.0).ToArray();
        double Sum(Func<int, double> f) => Enumerable.Range(0, rows.Length).Sum(i => w[i] * f(i));
        double mr = Sum(i => rows[i]) / w.Sum(), mc = Sum(i => cols[i]) / w.Sum();
        double srr = Sum(i => (rows[i] - mr) * (rows[i] - mr)), scc = Sum(i => (cols[i] - mc) * (cols[i] - mc)), src = Sum(i => (rows[i] - mr) * (cols[i] - mc));
        double theta = 0.5 * Math.Atan2(2 * src, srr - scc);   // line direction (cos, sin) in (row, col)
        return new[] { mr, mc, -Math.Sin(theta), Math.Cos(theta) };
    }

    internal static double Residual(double[] line, double row, double col) => (row - line[0]) * line[2] + (col - line[1]) * line[3];

    internal static double[] Project(double[] line, double row, double col)
    {
        double d = Residual(line, row, col);
        return new[] { row - d * line[2], col - d * line[3] };
    }
}
