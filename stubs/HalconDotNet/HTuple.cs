// Stand-in for HALCON's HalconDotNet, written for this project from its callers; not the real library.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace HalconDotNet;

// A tuple of numbers (kept as double) or strings.
[Serializable]
public class HTuple
{
    readonly List<object> items;

    public HTuple() => items = new List<object>();
    public HTuple(params double[] values) => items = values.Select(v => (object)v).ToList();
    HTuple(IEnumerable<object> values) => items = values.ToList();

    public int Length => items.Count;
    public int TupleLength() => items.Count;
    public double D => items.Count == 1 ? At(0) : throw new HalconException("one value expected");

    // Reads one element; writing past the end pads the tuple with 0.
    public HTuple this[int index]
    {
        get => new HTuple(new[] { items[index] });
        set
        {
            if (value.Length != 1) throw new HalconException("one value expected");
            while (items.Count <= index) items.Add(0.0);
            items[index] = value.items[0];
        }
    }

    internal double At(int i) => items[i] is double d ? d : throw new HalconException("tuple element is not a number");
    internal string Str => items.Count == 1 ? items[0] as string : null;
    internal double[] Values() => Enumerable.Range(0, items.Count).Select(At).ToArray();

    public HTuple TupleConcat(HTuple other) => new HTuple(items.Concat(other.items));
    public HTuple TupleDeg() => Map(this, 0, (x, _) => x * 180 / Math.PI);
    public HTuple TupleRad() => Map(this, 0, (x, _) => x * Math.PI / 180);

    public override string ToString()
    {
        string text = string.Join(", ", items.Select(Text));
        return items.Count == 1 ? text : "[" + text + "]";
    }

    /// <summary>
    /// An int becomes a double element here, whereas HALCON keeps integer elements. So 7 / 2 gives
    /// 3.5 in this stub but 3 in HALCON, which divides two integers as integers.
    /// </summary>
    public static implicit operator HTuple(int value) => new HTuple(value);
    public static implicit operator HTuple(double value) => new HTuple(value);
    public static implicit operator HTuple(string value) => new HTuple(new object[] { value });
    public static implicit operator HTuple(double[] values) => new HTuple(values);
    public static implicit operator HTuple(int[] values) => new HTuple(values.Select(v => (double)v).ToArray());
    public static implicit operator double(HTuple tuple) => tuple.D;
    public static implicit operator int(HTuple tuple) => (int)tuple.D;

    // Element-wise operation; a one-element side is repeated. + joins strings, as in "row: " + tuple.
    static HTuple Map(HTuple a, HTuple b, Func<double, double, double> op)
    {
        int n = a.Length == 1 ? b.Length : b.Length == 1 || b.Length == a.Length ? a.Length : throw new HalconException("tuple lengths differ");
        var result = new object[n];
        for (int i = 0; i < n; i++)
        {
            object x = a.items[a.Length == 1 ? 0 : i], y = b.items[b.Length == 1 ? 0 : i];
            result[i] = x is double dx && y is double dy ? op(dx, dy) : op == Add ? Text(x) + Text(y) : throw new HalconException("tuple element is not a number");
        }
        return new HTuple(result);
    }

    static string Text(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);

    static readonly Func<double, double, double> Add = (x, y) => x + y, Sub = (x, y) => x - y, Mul = (x, y) => x * y, Div = (x, y) => x / y;

    public static HTuple operator +(HTuple a, HTuple b) => Map(a, b, Add);
    public static HTuple operator -(HTuple a, HTuple b) => Map(a, b, Sub);
    public static HTuple operator *(HTuple a, HTuple b) => Map(a, b, Mul);
    public static HTuple operator /(HTuple a, HTuple b) => Map(a, b, Div);

    // Comparisons look at the first value of each side.
    public static bool operator <(HTuple a, HTuple b) => a.At(0) < b.At(0);
    public static bool operator >(HTuple a, HTuple b) => a.At(0) > b.At(0);
    public static bool operator <=(HTuple a, HTuple b) => a.At(0) <= b.At(0);
    public static bool operator >=(HTuple a, HTuple b) => a.At(0) >= b.At(0);
}
