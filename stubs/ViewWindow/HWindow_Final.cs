// Stand-in for the HWindow_Final display control of the third-party ViewWindow library, written
// for this project from its callers; it is not that library.
using System.Windows.Forms;
using HalconDotNet;
using ViewWindow.Model;

namespace ViewWindow
{
    /// <summary>A display control: one HWindowControl that shows an image and the ROIs to edit.</summary>
    public class HWindow_Final : UserControl
    {
        private readonly HWindowControl hWindowControl = new HWindowControl { Dock = DockStyle.Fill };
        private HImage image;
        private int dragHandle = -1;
        private ROI dragged;

        public Model.ViewWindow viewWindow;
        /// <summary>While true the brush paints and the mouse edits no ROI.</summary>
        public bool DrawModel;

        public HWindow_Final()
        {
            viewWindow = new Model.ViewWindow(this);
            Controls.Add(hWindowControl);
            hWindowControl.MouseDown += (s, e) => StartDrag();
            hWindowControl.MouseMove += (s, e) => Drag();
            hWindowControl.MouseUp += (s, e) => dragged = null;
        }

        public HWindowControl getHWindowControl()
        {
            return hWindowControl;
        }

        /// <summary>Clears the window, fits the view to the image and shows it with the ROIs.</summary>
        public void HobjectToHimage(HImage image)
        {
            this.image = image;
            ClearWindow();
            hWindowControl.HalconWindow.DispObj(image);
            viewWindow.Draw();
        }

        public void DispObj(HObject obj)
        {
            hWindowControl.HalconWindow.DispObj(obj);
        }

        public void DispObj(HObject obj, string color)
        {
            hWindowControl.HalconWindow.SetColor(color);
            hWindowControl.HalconWindow.DispObj(obj);
        }

        public void ClearWindow()
        {
            hWindowControl.HalconWindow.ClearWindow();
        }

        /// <summary>
        /// Lets the user drag a rectangle with the left button and returns region united with it.
        /// </summary>
        public HRegion SetROI(HRegion region)
        {
            HWindow window = hWindowControl.HalconWindow;
            int row0 = -1, col0 = -1, row = 0, col = 0, button = 0;
            DrawModel = true;
            while (Visible && (row0 < 0 || button == 1))
            {
                Application.DoEvents();
                try
                {
                    window.GetMposition(out row, out col, out button);
                }
                catch (HalconException)
                {
                    continue;
                }
                if (button == 1 && row0 < 0)
                {
                    row0 = row;
                    col0 = col;
                }
                if (row0 >= 0)
                {
                    HobjectToHimage(image);
                    HOperatorSet.GenContourPolygonXld(out HObject outline, new HTuple(new double[] { row0, row0, row, row, row0 }), new HTuple(new double[] { col0, col, col, col0, col0 }));
                    DispObj(outline, "yellow");
                }
            }
            DrawModel = false;
            if (row0 < 0) return region;
            HRegion rectangle = new HRegion();
            rectangle.GenRectangle1(System.Math.Min(row0, row), System.Math.Min(col0, col), System.Math.Max(row0, row), System.Math.Max(col0, col));
            return region.IsInitialized() ? region.Union2(rectangle) : rectangle;
        }

        private void StartDrag()
        {
            if (DrawModel || viewWindow.rois == null) return;
            try
            {
                hWindowControl.HalconWindow.GetMposition(out int row, out int col, out int button);
                hWindowControl.HalconWindow.GetPart(out HTuple row1, out HTuple col1, out HTuple row2, out HTuple col2);
                foreach (ROI roi in viewWindow.rois)
                {
                    dragHandle = roi.Handle(row, col, (row2 - row1).D / 60 + 3);
                    dragged = dragHandle < 0 ? null : roi;
                    if (dragged != null) return;
                }
            }
            catch (HalconException)
            {
            }
        }

        private void Drag()
        {
            if (dragged == null || DrawModel) return;
            try
            {
                hWindowControl.HalconWindow.GetMposition(out int row, out int col, out int button);
                dragged.Drag(dragHandle, row, col);
                if (image != null) HobjectToHimage(image);
            }
            catch (HalconException)
            {
            }
        }
    }
}
