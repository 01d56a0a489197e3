// Stand-in for HALCON's HalconDotNet, written for this project from its callers; not the real library.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace HalconDotNet;

// Control that paints its HWindow's display list.
public class HWindowControl : Control
{
    public HWindowControl()
    {
        DoubleBuffered = true;
        ResizeRedraw = true;
        HalconWindow = new HWindow(this);
    }

    public HWindow HalconWindow { get; }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        HalconWindow.Paint(e.Graphics);
    }
}

// Display list and the image part (row1, col1, row2, col2) shown, scaled to fit the control.
public class HWindow
{
    class Item { public Color Color; public Bitmap Image; public List<int> Runs; public List<double[]> Lines; }

    static readonly HashSet<HWindow> pending = new HashSet<HWindow>();
    readonly Control control;
    readonly List<Item> items = new List<Item>();
    readonly double[] part = { 0, 0, 479, 639 };
    Color color = Color.White;

    internal HWindow(Control control) => this.control = control;

    // An image resets the part and the display list; regions are filled, contours drawn as polylines.
    public void DispObj(HObject objectVal)
    {
        switch (objectVal.Kind)
        {
            case ObjKind.Image:
                lock (items)
                {
                    // Clearing the display list and refitting the part for each image is this
                    // stub's own behaviour. HALCON's disp_obj neither clears earlier graphics nor
                    // changes the image part.
                    items.Clear();
                    (part[0], part[1], part[2], part[3]) = (0, 0, objectVal.Height - 1, objectVal.Width - 1);
                    items.Add(new Item { Image = objectVal.ToBitmap() });
                }
                Flush();
                break;
            case ObjKind.Region: Add(new Item { Runs = objectVal.Runs }); break;
            case ObjKind.Xld: Add(new Item { Lines = objectVal.Contours }); break;
            default: throw new HalconException("object is not initialized");
        }
    }

    public void DispLine(HTuple row1, HTuple column1, HTuple row2, HTuple column2) =>
        Add(new Item { Lines = new List<double[]> { new double[] { row1, column1, row2, column2 } } });

    internal void DispArrow(double row1, double column1, double row2, double column2, double size)
    {
        double len = Math.Max(1e-9, Math.Sqrt(Math.Pow(row2 - row1, 2) + Math.Pow(column2 - column1, 2)));
        double dr = (row2 - row1) / len * size, dc = (column2 - column1) / len * size;
        Add(new Item { Lines = new List<double[]> { new[] { row1, column1, row2, column2 },
            new[] { row2 - dr - dc / 2, column2 - dc + dr / 2, row2, column2, row2 - dr + dc / 2, column2 - dc - dr / 2 } } });
    }

    // Colour names (spaces ignored) or "#rrggbb".
    public void SetColor(string color) =>
        this.color = color.StartsWith("#") ? ColorTranslator.FromHtml(color) : Color.FromName(color.Replace(" ", ""));

    /// <summary>
    /// The body is empty, so every line is drawn solid. HALCON uses the style as a dash pattern.
    /// </summary>
    public void SetLineStyle(HTuple style) { }

    public void ClearWindow()
    {
        lock (items) items.Clear();
        Flush();
    }

    public void GetPart(out HTuple row1, out HTuple column1, out HTuple row2, out HTuple column2) =>
        (row1, column1, row2, column2) = (part[0], part[1], part[2], part[3]);

    // Mouse position in image coordinates; button 1 left, 4 right, 0 none.
    public void GetMposition(out int row, out int column, out int button)
    {
        var p = control.PointToClient(Control.MousePosition);
        if (!control.ClientRectangle.Contains(p)) throw new HalconException("mouse is outside the window");
        Mapping(out double scale, out double dx, out double dy);
        row = (int)Math.Round((p.Y - dy) / scale);
        column = (int)Math.Round((p.X - dx) / scale);
        var b = Control.MouseButtons;
        // The middle button gives 0 here, and Shift and Ctrl are never added. HALCON reports 2 for
        // the middle button and adds 8 for Shift and 16 for Ctrl.
        button = b.HasFlag(MouseButtons.Left) ? 1 : b.HasFlag(MouseButtons.Right) ? 4 : 0;
    }

    void Add(Item item)
    {
        item.Color = color;
        lock (items) items.Add(item);
        Flush();
    }

    void Flush()
    {
        if (HOperatorSet.FlushGraphic) control.Invalidate();
        else lock (pending) pending.Add(this);
    }

    internal static void FlushPending()
    {
        HWindow[] windows;
        lock (pending) { windows = pending.ToArray(); pending.Clear(); }
        foreach (var window in windows) window.control.Invalidate();
    }

    // Screen = offset + image coordinate * scale, with the part centred and its aspect kept.
    void Mapping(out double scale, out double dx, out double dy)
    {
        double width = part[3] - part[1] + 1, height = part[2] - part[0] + 1;
        var size = control.ClientSize;
        scale = Math.Min(size.Width / width, size.Height / height);
        if (scale <= 0) scale = 1;
        dx = (size.Width - width * scale) / 2 + (0.5 - part[1]) * scale;
        dy = (size.Height - height * scale) / 2 + (0.5 - part[0]) * scale;
    }

    internal void Paint(Graphics g)
    {
        g.Clear(Color.Black);
        Mapping(out double scale, out double dx, out double dy);
        using (var matrix = new Matrix((float)scale, 0, 0, (float)scale, (float)dx, (float)dy)) g.Transform = matrix;
        g.InterpolationMode = InterpolationMode.NearestNeighbor;
        g.PixelOffsetMode = PixelOffsetMode.Half;
        lock (items)
            foreach (var item in items)
            {
                if (item.Image != null) g.DrawImage(item.Image, new RectangleF(-0.5f, -0.5f, item.Image.Width, item.Image.Height));
                // Regions are drawn at half opacity here, while HALCON's default fill mode paints
                // them opaque.
                if (item.Runs != null && item.Runs.Count > 0)
                    using (var brush = new SolidBrush(Color.FromArgb(128, item.Color)))
                        g.FillRectangles(brush, Enumerable.Range(0, item.Runs.Count / 3).Select(i =>
                            new RectangleF(item.Runs[3 * i + 1] - 0.5f, item.Runs[3 * i] - 0.5f, item.Runs[3 * i + 2] - item.Runs[3 * i + 1] + 1, 1)).ToArray());
                if (item.Lines != null)
                    using (var pen = new Pen(item.Color, (float)(1 / scale)))
                        foreach (var line in item.Lines.Where(l => l.Length >= 4))
                            g.DrawLines(pen, Enumerable.Range(0, line.Length / 2).Select(i => new PointF((float)line[2 * i + 1], (float)line[2 * i])).ToArray());
            }
    }
}
