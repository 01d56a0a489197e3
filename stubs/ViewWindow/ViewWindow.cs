// Stand-in for the ViewWindow class of the third-party ViewWindow display library, written for this
// project from its callers; it is not that library.
using System.Collections.Generic;
using HalconDotNet;

namespace ViewWindow.Model
{
    /// <summary>The ROIs of an HWindow_Final: the list last shown is the one the mouse edits.</summary>
    public class ViewWindow
    {
        private readonly HWindow_Final window;
        internal List<ROI> rois;

        public ViewWindow(HWindow_Final window)
        {
            this.window = window;
        }

        public void genRect2(double row, double column, double phi, double length1, double length2, ref List<ROI> rois)
        {
            if (rois == null) rois = new List<ROI>();
            rois.Add(new ROIRectangle2(row, column, phi, length1, length2));
            displayROI(rois);
        }

        public void displayROI(List<ROI> rois)
        {
            this.rois = rois;
            Draw();
        }

        internal void Draw()
        {
            if (rois == null) return;
            foreach (ROI roi in rois)
            {
                HTuple rows = roi.getRowsData(), cols = roi.getColsData();
                HOperatorSet.GenContourPolygonXld(out HObject outline, new HTuple(new double[] { rows[0], rows[1], rows[2], rows[3], rows[0] }), new HTuple(new double[] { cols[0], cols[1], cols[2], cols[3], cols[0] }));
                HOperatorSet.GenCrossContourXld(out HObject handles, new HTuple(new double[] { rows[4], rows[5], rows[7], rows[9] }), new HTuple(new double[] { cols[4], cols[5], cols[7], cols[9] }), 9, 0);
                window.DispObj(outline, "cyan");
                window.DispObj(handles, "cyan");
            }
        }
    }
}
