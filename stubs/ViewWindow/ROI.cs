// Stand-in for the ROI classes of the third-party ViewWindow display library, written for this
// project from its callers; it is not that library.
using System;
using HalconDotNet;

namespace ViewWindow.Model
{
    /// <summary>A region of interest that the display shows and the mouse edits.</summary>
    [Serializable]
    public abstract class ROI
    {
        /// <summary>The values that define the shape.</summary>
        public abstract HTuple getModelData();
        /// <summary>Rows of the shape's points; see the subclass for their order.</summary>
        public abstract HTuple getRowsData();
        public abstract HTuple getColsData();
        /// <summary>Index of the handle point within tolerance of (row, col), else -1.</summary>
        public abstract int Handle(double row, double col, double tolerance);
        /// <summary>Moves handle to (row, col), changing the shape.</summary>
        public abstract void Drag(int handle, double row, double col);
    }

    /// <summary>
    /// Rotated rectangle: centre, angle phi, half length length1 along phi and length2 across it.
    /// Points: 0-3 corners, 4 centre, 5 and 6 ends of the length1 axis (at phi and phi + 180°),
    /// 7 and 9 ends of the length2 axis (at phi + 90° and phi - 90°), 8 corner 0 again.
    /// </summary>
    [Serializable]
    public class ROIRectangle2 : ROI
    {
        private double row, col, phi, length1, length2;

        public ROIRectangle2(double row, double col, double phi, double length1, double length2)
        {
            this.row = row;
            this.col = col;
            this.phi = phi;
            this.length1 = length1;
            this.length2 = length2;
        }

        public double Lenth1
        {
            get { return length1; }
            set { length1 = value; }
        }

        public override HTuple getModelData()
        {
            return new HTuple(new[] { row, col, phi, length1, length2 });
        }

        private double[][] Points()
        {
            double ur = -Math.Sin(phi), uc = Math.Cos(phi), vr = -uc, vc = ur;
            Func<double, double, double[]> at = (a, b) => new[] { row + a * ur + b * vr, col + a * uc + b * vc };
            return new[]
            {
                at(length1, length2), at(-length1, length2), at(-length1, -length2), at(length1, -length2),
                at(0, 0), at(length1, 0), at(-length1, 0), at(0, length2), at(length1, length2), at(0, -length2)
            };
        }

        public override HTuple getRowsData()
        {
            return Array.ConvertAll(Points(), p => p[0]);
        }

        public override HTuple getColsData()
        {
            return Array.ConvertAll(Points(), p => p[1]);
        }

        public override int Handle(double row, double col, double tolerance)
        {
            double[][] points = Points();
            foreach (int i in new[] { 4, 5, 7, 9 })
                if (Math.Abs(points[i][0] - row) <= tolerance && Math.Abs(points[i][1] - col) <= tolerance)
                    return i;
            return -1;
        }

        public override void Drag(int handle, double row, double col)
        {
            double dr = row - this.row, dc = col - this.col;
            if (handle == 4)
            {
                this.row = row;
                this.col = col;
            }
            else if (handle == 5)
            {
                phi = Math.Atan2(-dr, dc);
                length1 = Math.Max(1, Math.Sqrt(dr * dr + dc * dc));
            }
            else if (handle == 7 || handle == 9)
            {
                length2 = Math.Max(1, Math.Abs(dr * Math.Cos(phi) + dc * Math.Sin(phi)));
            }
        }
    }
}
