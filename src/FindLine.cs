/*
 * Finds a straight edge in an image with a HALCON metrology model. It lays calipers along an
 * expected line taken from two corner points of the first ROI rectangle, measures edge points
 * along them and fits a line through those points. When a pose link is set, GetImage copies the
 * linked pose into point1, and the expected line is moved by the rigid transform from templatePose
 * to that pose; DataUp and LoadFrom make the current pose the new template. ExeModule is the run
 * path: it fetches the image, measures, can drop the ignoreNum points farthest from the first fit
 * and refit them with FitLine, then publishes the line, midpoint, angle and point-to-line distance
 * as outputs and in the job's ResultsDic. ShowContour and Work repeat the same measurement for
 * preview, and Work lets the user paint or erase final_region, a mask cut out of the image domain
 * before every measurement.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using ViewWindow.Model;
using HalconDotNet;

namespace ZenviNo
{
    /// <summary>
    /// Line-finding tool module. Its settings live in internal fields read by ExeModule,
    /// ShowContour and Work, and are copied into the UI_FindLine singleton by LoadFrom.
    /// </summary>
    [Serializable()]
    [Category("模块列表"), DisplayName("直线工具")]
    public class FindLine : ToolBase
    {



        //unitcell 赋值对象
        [NonSerializedAttribute]
        private Cthread unitCell = null;

        /// <summary>
        /// Input image, resolved from the Linkstring link on each GetImage call; ExeModule and
        /// ShowContour stop with an error message when it is null.
        /// </summary>
        private HImage Image;
        /// <summary>
        /// Caliper contours from the latest measurement, kept only in memory.
        /// </summary>
        [NonSerialized]
        private HObject contours;
        /// <summary>
        /// Handle of the metrology model that Work builds with HOperatorSet; Work's finally block
        /// clears it.
        /// </summary>
        [NonSerialized]
        HTuple handleIDs;

        /// <summary>
        /// Brush shape for Work, a circle from the constructor; Work moves it to the mouse position
        /// and adds it to or cuts it from final_region.
        /// </summary>
        internal HRegion brush_region = new HRegion();
        /// <summary>
        /// Painted mask. Every measurement path subtracts it from a full-image rectangle and
        /// reduces the image domain to the rest, so calipers find no edges inside it.
        /// </summary>
        internal HRegion final_region = new HRegion();

        //模块运行结果
        [NonSerialized]
        private CommonResult commonResult = new CommonResult();
        /// <summary>
        /// Per-run result list; ExeModule registers it in unitCell.ResultsDic under the module
        /// name.
        /// </summary>
        [NonSerialized]
        private List<CommonResult> ResultsList = new List<CommonResult>();

        /// <summary>
        /// ROI shapes from the view window. Only index 0 is used: it is cast to ROIRectangle2 for
        /// Length, and its row/column data entries 7 and 9 give the expected line's start and end.
        /// </summary>
        internal List<ROI> L_regions = new List<ROI>();
        /// <summary>
        /// Output pose list, rebuilt by each ExeModule run with a single entry: the line midpoint
        /// and angle.
        /// </summary>
        [NonSerializedAttribute]
        internal List<XYU> L_result = new List<XYU>();

        /// <summary>
        /// Copy of point1 taken by EditCaliper.
        /// </summary>
        internal XYU followedPose = new XYU();

        /// <summary>
        /// Edge polarity passed as measure_transition; LoadFrom maps "positive", "negative" and
        /// "all" to combo indices 0 to 2.
        /// </summary>
        internal string polarity = "positive";
        /// <summary>
        /// Number of calipers (num_measures); ShowContour and ExeModule require at least 2.
        /// </summary>
        internal int cliperNum = 20;
        internal bool displayCaliper = true;
        internal bool displayFeature = true;
        internal bool displayLine = true;
        /// <summary>
        /// Edge amplitude threshold (measure_threshold); the checks require at least 2.
        /// </summary>
        internal int threshold = 30;
        /// <summary>
        /// Edge selection passed as measure_select; LoadFrom maps "first", "last" and "all" to
        /// combo indices 0 to 2.
        /// </summary>
        internal string edgeSelect = "all";
        /// <summary>
        /// Minimum fit score passed as min_score.
        /// </summary>
        internal double minScore = 0.1;
        /// <summary>
        /// Link text of the input image. GetImage replaces it with its Machine.TranslationStr form
        /// before resolving it.
        /// </summary>
        internal string Linkstring = null;
        /// <summary>
        /// Link text of the position pose. Null means the expected line comes straight from the
        /// ROI; GetImage sets it back to null when the link resolves to nothing.
        /// </summary>
        internal string Linkstring0 = null;
        /// <summary>
        /// Number of measured points to discard as outliers before refitting; 0 uses the metrology
        /// model's own line.
        /// </summary>
        internal int ignoreNum = 0;
        /// <summary>
        /// Latest fitted line, published as the "直线" output.
        /// </summary>
        internal QLine resultLine = new QLine();
        /// <summary>
        /// Current pose from the pose link. Several methods treat Point.X == 0 as "no pose", so a
        /// real pose with X exactly 0 is handled as unlinked.
        /// </summary>
        internal XYU point1 = new XYU();
        /// <summary>
        /// Start and end coordinates of the expected line, after any pose transform. Each path
        /// clears the four lists together and adds one entry, so index 0 is the only line measured.
        /// </summary>
        internal List<HTuple> newExpectLineStartRow = new List<HTuple>();
        internal List<HTuple> newExpectLineStartCol = new List<HTuple>();
        internal List<HTuple> newExpectLineEndRow = new List<HTuple>();
        internal List<HTuple> newExpectLineEndCol = new List<HTuple>();
        /// <summary>
        /// Backing field for Length; the getter overwrites it from the ROI on every read.
        /// </summary>
        private int _length = 80;
        /// <summary>
        /// Half width of each caliper (measure_length2). ShowContour requires at least 5 and
        /// ExeModule at least 2.
        /// </summary>
        internal int Length1 = 5;
        /// <summary>
        /// Results stored as HTuple. The public properties round them to 3 decimals on read; _angle
        /// is in radians.
        /// </summary>
        HTuple _resultLineStartRow = 0, _resultLineStartCol = 0, _resultLineEndRow = 0, _resultLineEndCol = 0, _angle = 0;
        /// <summary>
        /// Offset in degrees subtracted from the measured angle after conversion to radians; for
        /// example, 90 subtracts π/2.
        /// </summary>
        public double AngleChange = 0;
        /// <summary>
        /// Caliper half length (measure_length1). The getter always reads Lenth1 of the first ROI,
        /// cast to ROIRectangle2 and truncated to int, so a value set here is replaced on the next
        /// read; it throws if L_regions is empty or holds another shape.
        /// </summary>
        internal int Length
        {
            get
            {
                _length = (int)((ROIRectangle2)L_regions[0]).Lenth1;
                return _length;
            }
            set
            {
                _length = value;
            }
        }
        /// <summary>
        /// Rounds the stored row to 3 decimals and writes the rounded value back, e.g. 12.34567
        /// becomes 12.346; the other result properties work the same way.
        /// </summary>
        internal double ResultLineStartRow
        {
            get
            {
                _resultLineStartRow = Math.Round(_resultLineStartRow.D, 3);
                return _resultLineStartRow;
            }
            set
            {
                _resultLineStartRow = value;
            }
        }
        internal double ResultLineStartCol
        {
            get
            {
                _resultLineStartCol = Math.Round(_resultLineStartCol.D, 3);
                return _resultLineStartCol;
            }
            set
            {
                _resultLineStartCol = value;
            }
        }

        internal double ResultLineEndRow
        {
            get
            {
                _resultLineEndRow = Math.Round(_resultLineEndRow.D, 3);
                return _resultLineEndRow;
            }
            set
            {
                _resultLineEndRow = value;
            }
        }
        internal double ResultLineEndCol
        {
            get
            {
                _resultLineEndCol = Math.Round(_resultLineEndCol.D, 3);
                return _resultLineEndCol;
            }
            set
            {
                _resultLineEndCol = value;
            }
        }
        /// <summary>
        /// Result angle in radians after AngleChange, rounded to 3 decimals on read.
        /// </summary>
        internal double Angle
        {
            get
            {
                _angle = Math.Round(_angle.D, 3);
                return _angle;
            }
            set
            {
                _angle = value;
            }
        }
        /// <summary>
        /// Raw object returned for the image link before the HImage cast.
        /// </summary>
        [NonSerialized]
        private object linkedImage = new object();
        /// <summary>
        /// Raw object returned for the pose link; GetImage accepts either a List&lt;XYU&gt; or a
        /// single XYU.
        /// </summary>
        [NonSerialized]
        private object linkedPose = new object();
        /// <summary>
        /// Distance from point1 to the result line. It is updated only when a pose is linked;
        /// otherwise it keeps its last value, 0 at first.
        /// </summary>
        [NonSerialized]
        double Distance = 0;

        /// <summary>
        /// Poses from the pose link. GetImage wraps a single linked pose into a one-entry list, and
        /// ExeModule reads the target pose from index 0.
        /// </summary>
        internal List<XYU> L_result0 = new List<XYU>();
        /// <summary>
        /// Last single pose received when the link does not hold a list.
        /// </summary>
        internal XYU L_result1 = new XYU();
        /// <summary>
        /// Reference pose the ROI was drawn for. Callers read index 0 without a check, so the
        /// constructor seeds one zero pose and DataUp and LoadFrom always leave exactly one entry.
        /// </summary>
        internal List<XYU> templatePose = new List<XYU>();
        /// <summary>
        /// Keeps Work's brush loop running while true.
        /// </summary>
        public bool drawMode = false;

        /// <summary>
        /// 清空内存
        /// </summary>
        /// <returns></returns>
        public override bool Clearmemory()
        {

            try
            {

                return true;
            }
            catch (Exception)
            {

                return false;
            }
        }

        /// <summary>
        /// Builds a new tool bound to the first image of the job selected in the job tree and
        /// creates a default rectangle ROI sized from that image. Any failure, such as no selected
        /// node, is logged and leaves the defaults in place.
        /// </summary>
        public FindLine()
        {
            try
            {
                // Links the first image of the currently selected job and shows the link text in
                // the UI before resolving it.
                Linkstring = Cthread.FindJobByName(UI_Tool.M_instance.jobView.SelectedNode.Text).GetOneImage();
                UI_FindLine.Instance.linkControls1.Text = Linkstring;
                GetImage();

                // Scales the default rectangle to the image: the arguments are height/4, width/4,
                // 0, height/20 and width/6; for a 1280×1024 image they are 256, 320, 0, 51.2 and
                // 213.33. Without an image, fixed values are used.
                if (Image != null)
                {
                    Image.GetImageSize(out HTuple img_Width, out HTuple img_Height);
                    UI_FindLine.Instance.hWindow_Final1.viewWindow.genRect2(img_Height.D / 4d, img_Width.D / 4d, 0, img_Height.D / 20d, img_Width.D / 6d, ref L_regions);
                }
                else
                {
                    UI_FindLine.Instance.hWindow_Final1.viewWindow.genRect2(100, 100, 0, 160, 120, ref L_regions);
                }
                // The UI and this tool share the same L_regions list, so edits made in the window
                // change the ROI used here.
                UI_FindLine.Instance.regions = L_regions;
                XYU xyr1 = new XYU();
                // One zero pose serves as the initial template; point1 is also zero, so no
                // transform is applied until a pose link delivers one.
                templatePose.Clear();
                xyr1.Point.X = 0;
                xyr1.Point.Y = 0;
                templatePose.Add(xyr1);

                // Default brush: a circle of radius 30 centred at row 50, column 50.
                brush_region.GenCircle(50, 50, 30);

                // Starts the mask as an empty object, so it is initialized but covers nothing.
                final_region.GenEmptyObj();

            }


            catch (Exception ex)
            {
                Log.SaveError(ex);

            }

        }

        /// <summary>
        /// 获取图像等信息
        /// </summary>
        internal void GetImage()
        {
            // Resolves the image and pose links against the job's outputs and refreshes the tool
            // window. Any exception, including an invalid cast of the linked image, is caught and
            // reported in the current UI language, and the fields keep their previous values.
            try
            {
                // The job is looked up once and cached in unitCell.
                if (unitCell == null)
                {
                    unitCell = this.GetJob(); //获取unitcell对象
                }
                if (Linkstring != null)
                {

                    // The link text is overwritten with its translated form, so later calls pass
                    // the already translated string back through TranslationStr.
                    Linkstring = Machine.TranslationStr(Linkstring);
                    linkedImage = unitCell.GetOutPutParamByName(Linkstring, UI_FindLine.Instance.linkControls1.DataType);//获取ToolMachine.dic_unitcell对象中tool链接参数的值
                    Image = (HImage)linkedImage;
                }

                // The pose link is optional; when set, it fills point1 from the first linked pose.
                if (Linkstring0 != null)
                {
                    Linkstring0 = Machine.TranslationStr(Linkstring0);
                    linkedPose = unitCell.GetOutPutParamByName(Linkstring0, UI_FindLine.Instance.linkControls2.DataType);//重载参数
                    // An unresolved pose link is reported and removed, so the tool falls back to
                    // the untransformed ROI on later runs.
                    if (linkedPose == null)
                    {
                        UI_Out.M_instance.Output("链接模块不存在", Color.Red);
                        Linkstring0 = null;
                        UI_FindLine.Instance.linkControls2.Text = "";
                    }
                    else
                    {
                        try
                        {
                            // The linked value can be a list of poses or a single pose. If the
                            // list cast fails, the single pose becomes a new L_result0. Only the
                            // first entry becomes point1.
                            L_result0 = (List<XYU>)linkedPose;
                            if (L_result0.Count > 0)
                            {
                                point1.Point.X = L_result0[0].Point.X;
                                point1.Point.Y = L_result0[0].Point.Y;
                                point1.U = L_result0[0].U;
                            }
                        }
                        catch
                        {
                            L_result1 = (XYU)linkedPose;
                            L_result0 = new List<XYU> { L_result1 };
                            point1.Point.X = L_result1.Point.X;
                            point1.Point.Y = L_result1.Point.Y;
                            point1.U = L_result1.U;
                        }


                    }

                }

                // Shows the image in the tool window only when that window is open and the job
                // selected in the job tree is this module's job.
                if (Image != null)
                {
                    if (UI_FindLine.Instance.Visible)
                    {
                        if (unitCell.jobName == Cthread.FindJobByName(UI_Tool.M_instance.jobView.SelectedNode.Text).jobName)
                        {
                            UI_FindLine.Instance.hWindow_Final1.HobjectToHimage(Image); //这里不建议，原因跨越太多对象，比较消耗性能

                        }
                    }
                }
            }
            catch
            {
                // Reports the failure in the configured language; any other language value prints
                // nothing.
                switch (Machine.language)
                {
                    case Language.English:
                        UI_Out.M_instance.Output("Failed to get the object", Color.Red);
                        break;
                    case Language.Chinese:
                        UI_Out.M_instance.Output("获取对象失败", Color.Red);
                        break;
                    case Language.Japanese:
                        UI_Out.M_instance.Output("オブジェクト取得失敗", Color.Red);
                        break;
                    case Language.Taiwanese:
                        UI_Out.M_instance.Output("รับวัตถุล้มเหลว", Color.Red);
                        break;
                    default:
                        break;
                }

            }
        }
        /// <summary>
        /// 绘制可擦写区域
        /// </summary>
        internal void Drawregionm()
        {
            // Lets the window edit the mask: an uninitialized or null region is replaced by a
            // fresh one, then SetROI's returned region becomes final_region. Errors are ignored
            // and leave the previous mask in place.
            try
            {
                if ((final_region == null) || !(final_region.IsInitialized()))
                {
                    final_region = new HRegion();
                }

                final_region = UI_FindLine.Instance.hWindow_Final1.SetROI(final_region);
            }
            catch
            {

            }
        }
        /// <summary>
        /// Makes the current linked pose the template. After this, the transform from templatePose
        /// to point1 is the identity until the linked pose moves, so the ROI stays where it was
        /// drawn on the current image. Without linked poses, the template is left unchanged.
        /// </summary>
        internal void DataUp()
        {
            if (L_result0.Count != 0)
            {
                templatePose.Clear();
                XYU xyr1 = new XYU();
                xyr1.Point.X = point1.Point.X;
                xyr1.Point.Y = point1.Point.Y;
                xyr1.U = point1.U;
                templatePose.Add(xyr1);
            }
        }
        /// <summary>
        /// Copies the stored settings into the UI_FindLine controls, previews the measurement
        /// without re-transforming the expected line, then rebases the template on the current
        /// pose. Exceptions are logged.
        /// </summary>
        internal void LoadFrom()
        {
            try
            {
                // Unknown strings match no case and leave the combo selection unchanged.
                switch (edgeSelect)
                {
                    case "first":
                        UI_FindLine.Instance.cbx_edgeSelect.SelectedIndex = 0;
                        break;
                    case "last":
                        UI_FindLine.Instance.cbx_edgeSelect.SelectedIndex = 1;
                        break;
                    case "all":
                        UI_FindLine.Instance.cbx_edgeSelect.SelectedIndex = 2;
                        break;
                }
                UI_FindLine.Instance.numericUpDown2.Value = Length1;
                UI_FindLine.Instance.checkBox1.Checked = displayCaliper;
                UI_FindLine.Instance.checkBox2.Checked = displayFeature;
                UI_FindLine.Instance.numericUpDown1.Value = minScore;
                switch (polarity)
                {
                    case "positive":
                        UI_FindLine.Instance.cbx_polarity.SelectedIndex = 0;
                        break;
                    case "negative":
                        UI_FindLine.Instance.cbx_polarity.SelectedIndex = 1;
                        break;
                    case "all":
                        UI_FindLine.Instance.cbx_polarity.SelectedIndex = 2;
                        break;
                }
                UI_FindLine.Instance.tbx_caliperNum.Value = cliperNum;
                UI_FindLine.Instance.tbx_threshold.Value = threshold;
                UI_FindLine.Instance.textBox2.Value = ignoreNum;

                UI_FindLine.Instance.checkBox3.Checked = displayLine;
                UI_FindLine.Instance.numericUpDown3.Value = Length;
                UI_FindLine.Instance.txbAngleChange.Value = AngleChange;
                HTuple startRow, startCol, endRow, endCol;
                HTuple newExpectLineStartRowT = 0, newExpectLineStartColT = 0;
                // With a pose, maps the ROI's points 7, 9 and 4 from the template pose to the
                // current pose; without one, uses the ROI points as they are and puts the centre
                // at 0,0.
                if (point1.Point.X != 0)
                {

                    HOperatorSet.VectorAngleToRigid(templatePose[0].Point.X, templatePose[0].Point.Y, templatePose[0].U, point1.Point.X, point1.Point.Y, point1.U, out HTuple homMat2D);

                    HOperatorSet.AffineTransPixel(homMat2D, L_regions[0].getRowsData()[7], L_regions[0].getColsData()[7], out startRow, out startCol);

                    HOperatorSet.AffineTransPixel(homMat2D, L_regions[0].getRowsData()[9], L_regions[0].getColsData()[9], out endRow, out endCol);
                    HOperatorSet.AffineTransPixel(homMat2D, L_regions[0].getRowsData()[4], L_regions[0].getColsData()[4], out newExpectLineStartRowT, out newExpectLineStartColT);

                }
                else
                {
                    startRow = L_regions[0].getRowsData()[7];
                    startCol = L_regions[0].getColsData()[7];
                    endRow = L_regions[0].getRowsData()[9];
                    endCol = L_regions[0].getColsData()[9];

                    newExpectLineStartRowT = 0;
                    newExpectLineStartColT = 0;
                }
                // Rebuilds the rectangle at the transformed position only when the ROI list is
                // empty.
                if (L_regions.Count == 0)
                {
                    UI_FindLine.Instance.hWindow_Final1.viewWindow.genRect2(newExpectLineStartRowT, newExpectLineStartColT, L_regions[0].getModelData()[2], L_regions[0].getModelData()[3], L_regions[0].getModelData()[4], ref L_regions);
                    UI_FindLine.Instance.regions = L_regions;
                }
                // trans is false, so ShowContour keeps the expected line already held in the lists
                // instead of recomputing it from the pose.
                ShowContour(false, false);
                // Same rebasing as DataUp: the current pose becomes the template.
                if (L_result0.Count != 0)
                {
                    templatePose.Clear();
                    XYU xyr1 = new XYU();
                    xyr1.Point.X = point1.Point.X;
                    xyr1.Point.Y = point1.Point.Y;
                    xyr1.U = point1.U;
                    templatePose.Add(xyr1);
                }
            }
            catch (Exception ex)
            {
                Log.SaveError(ex);
            }
        }

        /// <summary>
        /// Preview of one measurement in the tool window. showROI also draws the ROI list, and
        /// trans chooses whether a linked pose moves the expected line. Parameter, image or model
        /// errors are reported and end the call early; other HALCON errors propagate to the caller.
        /// </summary>
        internal void ShowContour(bool showROI, bool trans = true)
        {
            HTuple measuredRows, measuredCols;
            // Preview rule: at least 2 calipers, half length at least 2, half width at least 5 and
            // threshold at least 2.
            if ((cliperNum >= 2 && Length >= 2 && Length1 >= 5 && threshold >= 2) == false)
            {
                switch (Machine.language)
                {
                    case Language.English:
                        UI_Out.M_instance.Output("The parameter is incorrect", Color.Red);
                        break;
                    case Language.Chinese:
                        UI_Out.M_instance.Output("参数不对", Color.Red);
                        break;
                    case Language.Japanese:
                        UI_Out.M_instance.Output("パラメータ不正", Color.Red);
                        break;
                    case Language.Taiwanese:
                        UI_Out.M_instance.Output("พารามิเตอร์ไม่ถูกต้อง", Color.Red);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                HTuple handleIDs, width, height;
                HObject hObject;
                // With a pose link, the image and pose are re-read first so the preview uses the
                // latest upstream values.
                if (Linkstring0 != null)
                {
                    GetImage();
                    if (Image != null && Image.IsInitialized())
                    {
                        // When trans is false, the previous contents of the expected-line lists
                        // are used as they are.
                        if (trans)
                        {
                            newExpectLineStartRow.Clear();
                            newExpectLineStartCol.Clear();
                            newExpectLineEndRow.Clear();
                            newExpectLineEndCol.Clear();
                            // Rigid transform (rotation plus translation) from the template pose
                            // to the current pose, applied to the ROI's points 7 and 9 to place
                            // the expected line.
                            HOperatorSet.VectorAngleToRigid(templatePose[0].Point.X, templatePose[0].Point.Y, templatePose[0].U, point1.Point.X, point1.Point.Y, point1.U, out HTuple homMat2D);
                            HOperatorSet.AffineTransPixel(homMat2D, L_regions[0].getRowsData()[7], L_regions[0].getColsData()[7], out HTuple newExpectLineStartRowt, out HTuple newExpectLineStartColt);
                            HOperatorSet.AffineTransPixel(homMat2D, L_regions[0].getRowsData()[9], L_regions[0].getColsData()[9], out HTuple newExpectLineEndRowt, out HTuple newExpectLineEndColt);
                            newExpectLineStartRow.Add(newExpectLineStartRowt);
                            newExpectLineStartCol.Add(newExpectLineStartColt);
                            newExpectLineEndRow.Add(newExpectLineEndRowt);
                            newExpectLineEndCol.Add(newExpectLineEndColt);
                        }
                    }
                    else
                    {
                        switch (Machine.language)
                        {
                            case Language.English:
                                UI_Out.M_instance.Output("Image  Error", Color.Red);
                                break;
                            case Language.Chinese:
                                UI_Out.M_instance.Output("输入图像有误", Color.Red);
                                break;
                            case Language.Japanese:
                                UI_Out.M_instance.Output("入力画像誤り", Color.Red);
                                break;
                            case Language.Taiwanese:
                                UI_Out.M_instance.Output("ภาพอินพุตผิดพลาด", Color.Red);
                                break;
                            default:
                                break;
                        }
                        return;
                    }
                }
                else
                {
                    // Without a pose link, the expected line is simply the ROI's points 7 and 9.
                    newExpectLineStartRow.Clear();
                    newExpectLineStartCol.Clear();
                    newExpectLineEndRow.Clear();
                    newExpectLineEndCol.Clear();
                    newExpectLineStartRow.Add(L_regions[0].getRowsData()[7]);
                    newExpectLineStartCol.Add(L_regions[0].getColsData()[7]);
                    newExpectLineEndRow.Add(L_regions[0].getRowsData()[9]);
                    newExpectLineEndCol.Add(L_regions[0].getColsData()[9]);
                }
                // The model is sized to the image so HALCON can prepare the measure handles for
                // that size.
                HOperatorSet.CreateMetrologyModel(out handleIDs);
                HOperatorSet.GetImageSize(Image, out width, out height);
                HOperatorSet.SetMetrologyModelImageSize(handleIDs, width[0], height[0]);
                try
                {
                    // The positional lengths and threshold given here are replaced by the
                    // SetMetrologyObjectParam calls below.
                    HOperatorSet.AddMetrologyObjectLineMeasure(handleIDs, newExpectLineStartRow[0], newExpectLineStartCol[0], newExpectLineEndRow[0], newExpectLineEndCol[0], 5, 5, 1, 10, new HTuple(), new HTuple(), out HTuple row);
                }
                catch
                {
                    switch (Machine.language)
                    {
                        case Language.English:
                            UI_Out.M_instance.Output("CreateMetrologyModel Fail ", Color.Red);
                            break;
                        case Language.Chinese:
                            UI_Out.M_instance.Output("创建卡尺失败", Color.Red);
                            break;
                        case Language.Japanese:
                            UI_Out.M_instance.Output("キャリパー作成失敗 ", Color.Red);
                            break;
                        case Language.Taiwanese:
                            UI_Out.M_instance.Output("สร้างคาลิเปอร์ล้มเหลว", Color.Red);
                            break;
                        default:
                            break;
                    }
                    HOperatorSet.ClearMetrologyModel(handleIDs);
                    return;
                }
                try
                {
                    // The same parameter set is applied in ExeModule, so the preview matches a
                    // run.
                    HOperatorSet.SetMetrologyObjectParam(handleIDs, "all", "measure_transition", polarity);
                    HOperatorSet.SetMetrologyObjectParam(handleIDs, "all", "num_measures", cliperNum);
                    HOperatorSet.SetMetrologyObjectParam(handleIDs, "all", "measure_length1", Length);
                    HOperatorSet.SetMetrologyObjectParam(handleIDs, "all", "measure_length2", Length1);
                    HOperatorSet.SetMetrologyObjectParam(handleIDs, "all", "measure_threshold", threshold);
                    HOperatorSet.SetMetrologyObjectParam(handleIDs, "all", "measure_select", edgeSelect);
                    HOperatorSet.SetMetrologyObjectParam(handleIDs, "all", "min_score", minScore);
                }
                catch (Exception)
                {
                    switch (Machine.language)
                    {
                        case Language.English:
                            UI_Out.M_instance.Output("CreateMetrologyModel Fail ", Color.Red);
                            break;
                        case Language.Chinese:
                            UI_Out.M_instance.Output("设置参数有误", Color.Red);
                            break;
                        case Language.Japanese:
                            UI_Out.M_instance.Output("パラメータ設定誤り ", Color.Red);
                            break;
                        case Language.Taiwanese:
                            UI_Out.M_instance.Output("ตั้งค่าพารามิเตอร์ผิดพลาด", Color.Red);
                            break;
                        default:
                            break;
                    }
                    HOperatorSet.ClearMetrologyModel(handleIDs);
                    return;
                }

                // Removes the mask from the image domain: a full-image rectangle minus
                // final_region. Edges inside the painted area are therefore never measured.
                if (final_region != null)
                {
                    HObject hObject1;
                    HOperatorSet.GetImageSize(Image, out HTuple imgW, out HTuple imgH);
                    HOperatorSet.GenRectangle1(out HObject rec, 0, 0, imgH, imgW);
                    HOperatorSet.Difference(rec, final_region, out rec);
                    HOperatorSet.ReduceDomain(Image, rec, out hObject1);
                    HOperatorSet.ApplyMetrologyModel(hObject1, handleIDs);
                }
                else
                {
                    HOperatorSet.ApplyMetrologyModel(Image, handleIDs);
                }
                // Reads the caliper rectangles and the measured edge points.
                HOperatorSet.GetMetrologyObjectMeasures(out contours, handleIDs, "all", "all", out measuredRows, out measuredCols);
                if (UI_FindLine.Instance.Visible) UI_FindLine.Instance.hWindow_Final1.HobjectToHimage(Image);
                // showROI applies the model a second time with the same masking before drawing the
                // ROI list.
                if (showROI)
                {
                    if (final_region != null)
                    {
                        HObject hObject1;
                        HOperatorSet.GetImageSize(Image, out HTuple imgW, out HTuple imgH);
                        HOperatorSet.GenRectangle1(out HObject rec, 0, 0, imgH, imgW);
                        HOperatorSet.Difference(rec, final_region, out rec);
                        HOperatorSet.ReduceDomain(Image, rec, out hObject1);
                        HOperatorSet.ApplyMetrologyModel(hObject1, handleIDs);
                    }
                    else
                    {
                        HOperatorSet.ApplyMetrologyModel(Image, handleIDs);
                    }
                    if (UI_FindLine.Instance.Visible) UI_FindLine.Instance.hWindow_Final1.viewWindow.displayROI(L_regions);
                }
                if (UI_FindLine.Instance.Visible) UI_FindLine.Instance.hWindow_Final1.DispObj(contours, "blue");
                if (displayFeature)
                {
                    HOperatorSet.GetMetrologyObjectMeasures(out contours, handleIDs, "all", "all", out HTuple rowst, out HTuple colst);
                    UI_FindLine.Instance.hWindow_Final1.getHWindowControl().HalconWindow.GetPart(out HTuple wMin, out HTuple hMin, out HTuple wMax, out HTuple hMax);
                    // Cross size follows the span between the first and third values from GetPart,
                    // so crosses keep a similar on-screen size at any zoom; a span of 900 gives a
                    // size of 11.
                    HOperatorSet.GenCrossContourXld(out HObject cross, measuredRows, measuredCols, (wMax - wMin) / 90d + 1, 0);
                    if (UI_FindLine.Instance.Visible) UI_FindLine.Instance.hWindow_Final1.DispObj(cross, "orange");
                }
                // The fitted line contour, sampled at a 1.5 pixel resolution.
                HOperatorSet.GetMetrologyObjectResultContour(out hObject, handleIDs, "all", "all", 1.5);
                if (UI_FindLine.Instance.Visible) UI_FindLine.Instance.hWindow_Final1.DispObj(hObject, "green");
                // Handle is freed here. An exception above, after the model is created, leaves it
                // allocated.
                HOperatorSet.ClearMetrologyModel(handleIDs);
            }

        }

        /// <summary>
        /// Prepares the tool window for caliper editing: it shows the image and the existing ROIs,
        /// or creates a default rectangle when there are none. It also records the current pose in
        /// followedPose.
        /// </summary>
        internal void EditCaliper()
        {
            try
            {
                UI_FindLine.Instance.hWindow_Final1.HobjectToHimage(Image);
                // Default rectangle for an empty ROI list; its arguments are 400, 500, 0, 300 and
                // 200.
                if (L_regions.Count == 0) UI_FindLine.Instance.hWindow_Final1.viewWindow.genRect2(400, 500, 0, 300, 200, ref L_regions);
                else
                    UI_FindLine.Instance.hWindow_Final1.viewWindow.displayROI(L_regions); //这里不建议，原因跨越太多对象，比较消耗性能 如果要画图，会显示前一模块的结果
                UI_FindLine.Instance.regions = L_regions;

                followedPose.Point.X = point1.Point.X;
                followedPose.Point.Y = point1.Point.Y;
                followedPose.U = point1.U;
            }
            catch (Exception ex)
            {
                Log.SaveError(ex);
            }
        }

        /// <summary>
        /// Robust line fit through points given as rows (X) and columns (Y). It expects at least
        /// one point: X[0] throws on an empty array.
        /// </summary>
        private QLine FitLine(double[] X, double[] Y)
        {
            // Builds the point tuples one element at a time, then turns them into a polygon
            // contour for the fit.
            HTuple ax = X[0], by = Y[0];
            HObject hObject;
            for (int i = 1; i < X.Length; i++)
            {
                ax = ax.TupleConcat(X[i]);
                by = by.TupleConcat(Y[i]);
            }
            HOperatorSet.GenContourPolygonXld(out hObject, ax, by);
            // Tukey weighting lowers the influence of points far from the line; the contour's full
            // point set is used.
            HOperatorSet.FitLineContourXld(hObject, "tukey", -1, 0, 5, 2, out HTuple rowBegin, out HTuple colBegin, out HTuple rowEnd, out HTuple colEnd, out HTuple nr, out HTuple nc, out HTuple dist);
            QLine temp = new QLine();
            // 起点 and 终点 carry the fitted start and end, with X as row and Y as column.
            temp.起点.X = rowBegin;
            temp.起点.Y = colBegin;
            temp.终点.X = rowEnd;
            temp.终点.Y = colEnd;
            return temp;
        }
        /// <summary>
        /// Runs the tool. It resolves inputs, builds one metrology model for the expected line,
        /// measures, fits the result line, draws the overlays and publishes the outputs. It returns
        /// true only when a line with full parameters was found; early failures set RunStatic
        /// false, and thrown exceptions also publish a false "模块运行状态".
        /// </summary>
        public override bool ExeModule()
        {
            try
            {
                // Marked as running; each failure path resets it to false.
                RunStatic = true;

                // The UI singleton is required because settings, displays and result fields all go
                // through it.
                if (UI_FindLine.Instance == null)
                {
                    switch (Machine.language)
                    {
                        case Language.English:
                            UI_Out.M_instance.OutputMsg("Not instantiated, need reconfigure parameters", Color.Red);
                            break;
                        case Language.Chinese:
                            UI_Out.M_instance.OutputMsg("未实例，需要重新配置参数", Color.Red);
                            break;
                        case Language.Japanese:
                            UI_Out.M_instance.OutputMsg("未インスタンス化、パラメータ再設定必要", Color.Red);
                            break;
                        case Language.Taiwanese:
                            UI_Out.M_instance.OutputMsg("ยังไม่ได้สร้างอินสแตนซ์ ต้องกำหนดค่าพารามิเตอร์ใหม่", Color.Red);
                            break;
                        default:
                            break;
                    }
                    RunStatic = false;
                    return false;
                }


                // Resolves the image and pose links before outputs are cleared, so a run uses the
                // latest upstream results.
                GetImage();

                //每次执行模块清空输出  这条一定要放置在UI_FindLine.Instance == null后面，否则被反射出来调用会报异常
                base.DeleteOutput();

                if (Image == null)
                {
                    switch (Machine.language)
                    {
                        case Language.English:
                            UI_Out.M_instance.Output("Input image error", Color.Red);
                            break;
                        case Language.Chinese:
                            UI_Out.M_instance.Output("输入图像有误", Color.Red);
                            break;
                        case Language.Japanese:
                            UI_Out.M_instance.Output("入力画像誤り", Color.Red);
                            break;
                        case Language.Taiwanese:
                            UI_Out.M_instance.Output("ภาพอินพุตผิดพลาด", Color.Red);
                            break;
                        default:
                            break;
                    }
                    RunStatic = false;
                    return false;
                }


                if ((Image != null && Image.IsInitialized()))
                {
                    if (UI_FindLine.Instance.Visible) UI_FindLine.Instance.hWindow_Final1.HobjectToHimage(Image);

                    newExpectLineStartRow.Clear();
                    newExpectLineStartCol.Clear();
                    newExpectLineEndRow.Clear();
                    newExpectLineEndCol.Clear();
                    // ResultsList is not serialized, so after loading it is null and is recreated
                    // here.
                    if (ResultsList == null) ResultsList = new List<CommonResult>();
                    if (ResultsList.Count > 0) ResultsList.Clear();
                    if (unitCell.ResultsDic == null) unitCell.ResultsDic = new Dictionary<string, List<CommonResult>>();

                    // Registers this module's result list under its name on the first run; later
                    // runs empty the registered list instead.
                    if (!unitCell.ResultsDic.ContainsKey(base.ModuleParam.ModuleName))
                    {
                        unitCell.ResultsDic.Add(base.ModuleParam.ModuleName, ResultsList);
                    }
                    else
                    {
                        unitCell.ResultsDic[base.ModuleParam.ModuleName].Clear();
                    }
                    // With a pose, the ROI line is moved by the rigid transform from the template
                    // to L_result0[0], which GetImage fills with the same values it copies into
                    // point1.
                    if (point1.Point.X != 0)
                    {
                        HOperatorSet.VectorAngleToRigid(templatePose[0].Point.X, templatePose[0].Point.Y, templatePose[0].U, L_result0[0].Point.X, L_result0[0].Point.Y, L_result0[0].U, out HTuple homMat2D);
                        HOperatorSet.AffineTransPixel(homMat2D, L_regions[0].getRowsData()[7], L_regions[0].getColsData()[7], out HTuple startRowt, out HTuple startColt);
                        HOperatorSet.AffineTransPixel(homMat2D, L_regions[0].getRowsData()[9], L_regions[0].getColsData()[9], out HTuple endRowt, out HTuple endColt);

                        newExpectLineStartRow.Add(startRowt);
                        newExpectLineStartCol.Add(startColt);
                        newExpectLineEndRow.Add(endRowt);
                        newExpectLineEndCol.Add(endColt);
                    }
                    else
                    {
                        // Without a pose, the ROI's points 7 and 9 are the expected line as drawn.
                        newExpectLineStartRow.Add(L_regions[0].getRowsData()[7]);
                        newExpectLineStartCol.Add(L_regions[0].getColsData()[7]);
                        newExpectLineEndRow.Add(L_regions[0].getRowsData()[9]);
                        newExpectLineEndCol.Add(L_regions[0].getColsData()[9]);
                    }

                    // Run rule: at least 2 calipers, half length and half width at least 2,
                    // threshold at least 2. The half width bound is looser here than in
                    // ShowContour.
                    if ((cliperNum >= 2 && Length >= 2 && Length1 >= 2 && threshold >= 2) == false)
                    {
                        switch (Machine.language)
                        {
                            case Language.English:
                                UI_Out.M_instance.Output("Parameters incorrect", Color.Red);
                                break;
                            case Language.Chinese:
                                UI_Out.M_instance.Output("参数不对", Color.Red);
                                break;
                            case Language.Japanese:
                                UI_Out.M_instance.Output("パラメータ不正", Color.Red);
                                break;
                            case Language.Taiwanese:
                                UI_Out.M_instance.Output("พารามิเตอร์ไม่ถูกต้อง", Color.Red);
                                break;
                            default:
                                break;
                        }
                        RunStatic = false;
                        return false;
                    }

                    // The lists hold exactly one line at this point, so the loop body runs once.
                    for (int i1 = 0; i1 < newExpectLineStartRow.Count; i1++)
                    {
                        // A new model is created and cleared on every exit of the iteration, so no
                        // handle outlives the run when the steps succeed.
                        HMetrologyModel hMetrologyModel = new HMetrologyModel();
                        hMetrologyModel.CreateMetrologyModel();
                        Image.GetImageSize(out HTuple width, out HTuple height);
                        hMetrologyModel.SetMetrologyModelImageSize(width[0], height[0]);
                        try
                        {
                            // The positional lengths and threshold are replaced by the parameter
                            // calls that follow.
                            hMetrologyModel.AddMetrologyObjectLineMeasure(
                                     newExpectLineStartRow[i1],
                                     newExpectLineStartCol[i1],
                                     newExpectLineEndRow[i1],
                                     newExpectLineEndCol[i1],
                                     5, 5, 1, 10,
                                     new HTuple(), new HTuple());
                        }
                        catch (Exception)
                        {
                            switch (Machine.language)
                            {
                                case Language.English:
                                    UI_Out.M_instance.Output("Create caliper failed", Color.Red);
                                    break;
                                case Language.Chinese:
                                    UI_Out.M_instance.Output("创建卡尺失败", Color.Red);
                                    break;
                                case Language.Japanese:
                                    UI_Out.M_instance.Output("キャリパー作成失敗", Color.Red);
                                    break;
                                case Language.Taiwanese:
                                    UI_Out.M_instance.Output("สร้างคาลิเปอร์ล้มเหลว", Color.Red);
                                    break;
                                default:
                                    break;
                            }
                            hMetrologyModel.ClearMetrologyModel();
                            RunStatic = false;
                            return false;
                        }

                        // Same parameter set as ShowContour, so a run matches the preview.
                        try
                        {
                            hMetrologyModel.SetMetrologyObjectParam("all", "measure_transition", this.polarity);
                            hMetrologyModel.SetMetrologyObjectParam("all", "num_measures", this.cliperNum);
                            hMetrologyModel.SetMetrologyObjectParam("all", "measure_length1", this.Length);
                            hMetrologyModel.SetMetrologyObjectParam("all", "measure_length2", this.Length1);
                            hMetrologyModel.SetMetrologyObjectParam("all", "measure_threshold", this.threshold);
                            hMetrologyModel.SetMetrologyObjectParam("all", "measure_select", this.edgeSelect);
                            hMetrologyModel.SetMetrologyObjectParam("all", "min_score", this.minScore);
                        }
                        catch (Exception)
                        {
                            switch (Machine.language)
                            {
                                case Language.English:
                                    UI_Out.M_instance.Output("Set parameters failed", Color.Red);
                                    break;
                                case Language.Chinese:
                                    UI_Out.M_instance.Output("设置参数失败", Color.Red);
                                    break;
                                case Language.Japanese:
                                    UI_Out.M_instance.Output("パラメータ設定失敗", Color.Red);
                                    break;
                                case Language.Taiwanese:
                                    UI_Out.M_instance.Output("ตั้งค่าพารามิเตอร์ล้มเหลว", Color.Red);
                                    break;
                                default:
                                    break;
                            }
                            hMetrologyModel.ClearMetrologyModel();
                            RunStatic = false;
                            return false;
                        }

                        // Masks only when final_region holds at least one region; the empty object
                        // from the constructor leaves the full image.
                        if (final_region != null && final_region.IsInitialized() && final_region.Area.Length > 0)
                        {
                            HImage imgR;
                            Image.GetImageSize(out HTuple imgW, out HTuple imgH);
                            HRegion rec = new HRegion();
                            rec.GenRectangle1(0, 0, imgH, imgW);
                            rec = rec.Difference(final_region);
                            imgR = Image.ReduceDomain(rec);
                            hMetrologyModel.ApplyMetrologyModel(imgR);
                        }
                        else
                        {
                            hMetrologyModel.ApplyMetrologyModel(Image);
                        }

                        // Edge points measured by all calipers; these rows and cols feed the
                        // crosses and the ignoreNum refit.
                        contours = hMetrologyModel.GetMetrologyObjectMeasures("all", "all", out HTuple rows, out HTuple cols);
                        // When enabled, caliper outlines are published as the "卡尺" output and
                        // drawn with a direction arrow.
                        if (displayCaliper)
                        {
                            HXLD tempXLD = new HXLD(contours);
                            List<HXLD> hXLDs = new List<HXLD>();
                            hXLDs.Add(tempXLD);
                            base.AddOutPutParam("卡尺", DataType.轮廓.ToString(), hXLDs);
                            // Drawing goes to the tool window when it is open; otherwise to the
                            // main image window, but only from the run screen and not during a
                            // single tool run.
                            if (UI_FindLine.Instance.Visible) UI_FindLine.Instance.hWindow_Final1.DispObj(contours, "blue");
                            else //不是单步测试时，结果也显示在主显示控件上
                            {
                                if (Solution.starfrom)  //运行界面才显示到主控件上
                                {
                                    if (Operatoolrun == false)//工具运行时，不刷新显示控件，如果要显示必须要先点运行步骤在点 工具运行
                                    {
                                        this.GetImageWindowControl().hwc_imageWindow.DispObj(contours, "blue");
                                    }

                                }
                            }

                            // The arrow is perpendicular to the expected line at its midpoint.
                            // AngleLx gives the line direction in radians, adding π/2 turns it by
                            // 90°, and negative degrees are shifted by 360 into 0 to 360.
                            HOperatorSet.AngleLx(newExpectLineStartRow[i1], newExpectLineStartCol[i1], newExpectLineEndRow[i1], newExpectLineEndCol[i1], out HTuple arrowAngle);
                            arrowAngle = arrowAngle + Math.PI / 2;
                            arrowAngle = arrowAngle.TupleDeg();
                            if (arrowAngle < 0) arrowAngle = arrowAngle + 360;
                            // Arrow start: the midpoint of the expected line.
                            HTuple startRowt = (newExpectLineStartRow[i1] + newExpectLineEndRow[i1]) / 2;
                            HTuple startColt = (newExpectLineStartCol[i1] + newExpectLineEndCol[i1]) / 2;
                            // Arrow length is 100 pixels longer than the caliper half length, e.g.
                            // 180 for Length 80.
                            double size = Length + 100;
                            double zuobiaox;
                            double zuobiaoy;
                            // Each quadrant picks the signs of the row/column offsets so the arrow
                            // points along arrowAngle in image coordinates, where rows grow downward.
                            if (0 <= arrowAngle && arrowAngle <= 90)
                            {
                                // Example: a horizontal line drawn left to right has AngleLx 0, so
                                // arrowAngle is 90, zuobiaox equals size and zuobiaoy is 0, and
                                // the arrow points straight up from the midpoint.
                                zuobiaox = Math.Abs(size * Math.Sin(arrowAngle.TupleRad().D));
                                zuobiaoy = Math.Abs(size * Math.Cos(arrowAngle.TupleRad().D));
                                if (UI_FindLine.Instance.Visible)
                                {
                                    HOperatorSet.DispArrow(UI_FindLine.Instance.hWindow_Final1.getHWindowControl().HalconWindow, startRowt, startColt, startRowt - zuobiaox, startColt + zuobiaoy, 5);
                                    HOperatorSet.SetColor(UI_FindLine.Instance.hWindow_Final1.getHWindowControl().HalconWindow, "red");
                                }
                                else
                                {
                                    if (Solution.starfrom)
                                    {
                                        if (Operatoolrun == false)//工具运行时，不刷新显示控件，如果要显示必须要先点运行步骤在点 工具运行
                                        {
                                            HOperatorSet.DispArrow(this.GetImageWindowControl().hwc_imageWindow.getHWindowControl().HalconWindow, startRowt, startColt, startRowt - zuobiaox, startColt + zuobiaoy, 5);
                                            HOperatorSet.SetColor(this.GetImageWindowControl().hwc_imageWindow.getHWindowControl().HalconWindow, "red");
                                        }
                                    }
                                }
                            }
                            else if (90 <= arrowAngle && arrowAngle <= 180)
                            {
                                // Uses the supplement 180 - arrowAngle, so both offsets are
                                // non-negative and the arrow goes up and to the left.
                                zuobiaox = (size * Math.Sin((180 - arrowAngle).TupleRad().D));
                                zuobiaoy = (size * Math.Cos((180 - arrowAngle).TupleRad().D));
                                if (UI_FindLine.Instance.Visible)
                                {
                                    HOperatorSet.DispArrow(UI_FindLine.Instance.hWindow_Final1.getHWindowControl().HalconWindow, startRowt, startColt, startRowt - zuobiaox, startColt - zuobiaoy, 5);
                                }
                                else
                                {
                                    if (Solution.starfrom)
                                    {
                                        if (Operatoolrun == false)//工具运行时，不刷新显示控件，如果要显示必须要先点运行步骤在点 工具运行
                                        {
                                            HOperatorSet.DispArrow(this.GetImageWindowControl().hwc_imageWindow.getHWindowControl().HalconWindow, startRowt, startColt, startRowt - zuobiaox, startColt - zuobiaoy, 5);
                                        }
                                    }

                                }
                            }
                            else if (180 <= arrowAngle && arrowAngle <= 270)
                            {
                                // Between 180 and 270 the sine of the negated angle is positive
                                // and the cosine is negative, so the arrow goes down and to the
                                // left.
                                zuobiaox = (size * Math.Sin((arrowAngle * (-1)).TupleRad().D));
                                zuobiaoy = (size * Math.Cos((arrowAngle * (-1)).TupleRad().D));
                                // This branch is gated by Runtool rather than by the tool window
                                // being visible.
                                if (Runtool)
                                {
                                    HOperatorSet.DispArrow(UI_FindLine.Instance.hWindow_Final1.getHWindowControl().HalconWindow, startRowt, startColt, startRowt + zuobiaox, startColt + zuobiaoy, 5);
                                }
                                else
                                {
                                    if (Solution.starfrom)
                                    {
                                        if (Operatoolrun == false)//工具运行时，不刷新显示控件，如果要显示必须要先点运行步骤在点 工具运行
                                        {
                                            int windowWidth = this.GetImageWindowControl().hwc_imageWindow.getHWindowControl().Width;
                                            if (windowWidth > 0)
                                            {
                                                HOperatorSet.DispArrow(this.GetImageWindowControl().hwc_imageWindow.getHWindowControl().HalconWindow, startRowt, startColt, startRowt + zuobiaox, startColt + zuobiaoy, 5);
                                                HOperatorSet.DispArrow(this.GetImageWindowControl().hwc_imageWindow.getHWindowControl().HalconWindow, startRowt, startColt, startRowt + zuobiaox, startColt + zuobiaoy, 5);

                                            }

                                        }

                                    }
                                }


                            }
                            else if (270 <= arrowAngle && arrowAngle <= 360)
                            {
                                // Between 270 and 360, adding 180 and taking absolute values gives
                                // non-negative offsets, so the arrow goes down and to the right.
                                zuobiaox = Math.Abs(size * Math.Sin((arrowAngle + 180).TupleRad().D));
                                zuobiaoy = Math.Abs(size * Math.Cos((arrowAngle + 180).TupleRad().D));
                                if (Runtool)
                                {
                                    HOperatorSet.DispArrow(UI_FindLine.Instance.hWindow_Final1.getHWindowControl().HalconWindow, startRowt, startColt, startRowt + zuobiaox, startColt + zuobiaoy, 5);

                                }
                                else
                                {
                                    if (Solution.starfrom)
                                    {
                                        if (Operatoolrun == false)//工具运行时，不刷新显示控件，如果要显示必须要先点运行步骤在点 工具运行
                                        {
                                            HOperatorSet.DispArrow(this.GetImageWindowControl().hwc_imageWindow.getHWindowControl().HalconWindow, startRowt, startColt, startRowt + zuobiaox, startColt + zuobiaoy, 5);
                                        }

                                    }
                                }
                            }
                        }
                        // Marks each measured edge point with a fixed-size orange cross.
                        if (displayFeature)
                        {
                            HXLDCont cross = new HXLDCont();
                            cross.GenCrossContourXld(rows, cols, 12, 0);
                            if (UI_FindLine.Instance.Visible)
                            {
                                UI_FindLine.Instance.hWindow_Final1.DispObj(cross, "orange");
                            }
                            else
                            {
                                if (Solution.starfrom)
                                {
                                    if (Operatoolrun == false)//工具运行时，不刷新显示控件，如果要显示必须要先点运行步骤在点 工具运行
                                    {
                                        this.GetImageWindowControl().hwc_imageWindow.DispObj(cross, "orange");
                                    }

                                }
                            }

                        }
                        // Line contour from the metrology fit; the ignoreNum branch measures point
                        // distances against it.
                        HXLD contour = hMetrologyModel.GetMetrologyObjectResultContour("all", "all", 1.5);
                        // With no outliers to drop, the metrology model's own fitted line is the
                        // result.
                        if (ignoreNum == 0)
                        {
                            HTuple result;
                            if (displayFeature)
                            {
                                HXLDCont cross1 = new HXLDCont();
                                cross1.GenCrossContourXld(rows, cols, 12, 0);
                                HXLD tempXLD1 = new HXLD(cross1);
                                List<HXLD> hXLDs1 = new List<HXLD>();
                                hXLDs1.Add(tempXLD1);
                                base.AddOutPutParam("识别点", DataType.点集.ToString(), hXLDs1); //测点的结果不直接取，不接受外部链接
                                if (UI_FindLine.Instance.Visible)
                                    UI_FindLine.Instance.hWindow_Final1.DispObj(cross1, "orange");
                                else
                                {
                                    if (Solution.starfrom)
                                    {
                                        if (Operatoolrun == false)//工具运行时，不刷新显示控件，如果要显示必须要先点运行步骤在点 工具运行
                                        {
                                            this.GetImageWindowControl().hwc_imageWindow.DispObj(cross1, "orange");
                                        }

                                    }
                                }
                            }


                            // For a line object, all_param holds the begin row, begin column, end
                            // row and end column; fewer than four values means no line was fitted.
                            result = hMetrologyModel.GetMetrologyObjectResult("all", "all", "result_type", "all_param");
                            contour = hMetrologyModel.GetMetrologyObjectResultContour("all", "all", 1.5);
                            if (result.Length >= 4)
                            {
                                ResultLineStartRow = result[0];
                                ResultLineStartCol = result[1];
                                ResultLineEndRow = result[2];
                                ResultLineEndCol = result[3];
                                XY StartPoint = new XY() { X = ResultLineStartRow, Y = ResultLineStartCol };
                                XY EndPoint = new XY() { X = ResultLineEndRow, Y = ResultLineEndCol };
                                resultLine = new QLine() { 起点 = StartPoint, 终点 = EndPoint };
                                // Line angle from the fitted start to end, in radians with rows
                                // growing downward, so a line from (100,200) to (300,400) gives
                                // -π/4.
                                HOperatorSet.AngleLx(ResultLineStartRow, ResultLineStartCol, ResultLineEndRow, ResultLineEndCol, out _angle);
                                // With AngleChange 0 the angle stays unchanged; with AngleChange
                                // 45 the -π/4 above becomes -π/2.
                                _angle = _angle-AngleChange/180*Math.PI ;
                                if (displayLine)
                                {
                                    if (UI_FindLine.Instance.Visible)
                                    {
                                        UI_FindLine.Instance.hWindow_Final1.DispObj(contour, "green");
                                    }
                                    else
                                    {
                                        if (Solution.starfrom)
                                        {
                                            if (Operatoolrun == false)//工具运行时，不刷新显示控件，如果要显示必须要先点运行步骤在点 工具运行
                                            {
                                                this.GetImageWindowControl().hwc_imageWindow.DispObj(contour, "green");
                                            }

                                        }
                                    }
                                    HXLD tempXLD = new HXLD(contour);
                                    List<HXLD> hXLDs = new List<HXLD>();
                                    hXLDs.Add(tempXLD);
                                    base.AddOutPutParam("结果直线", DataType.轮廓.ToString(), hXLDs); //测点的结果不直接取，不接受外部链接
                                }



                            }
                            else
                            {
                                // No line found: the model is freed and the run fails without
                                // publishing outputs.
                                hMetrologyModel.ClearMetrologyModel();
                                RunStatic = false;
                                return false;
                            }
                        }
                        else
                        {
                            // Outlier path: every measured point is scored by its distance to the
                            // first fitted line, the ignoreNum farthest points are dropped and the
                            // rest are refitted.
                            hMetrologyModel.GetMetrologyObjectMeasures("all", "all", out HTuple rowst, out HTuple colst);
                            List<MeasuredPoint> list = new List<MeasuredPoint>();
                            for (int i = 0; i < rowst.TupleLength(); i++)
                            {
                                // DistancePc gives the minimum and maximum distance from the point
                                // to the contour; the minimum is kept as the score.
                                HOperatorSet.DistancePc(contour, rowst[i], colst[i], out HTuple dis, out HTuple disMax);
                                MeasuredPoint t = new MeasuredPoint();
                                t.row = rowst[i];
                                t.col = colst[i];
                                t.distance = dis.D;
                                list.Add(t);
                            }
                            // Exchange sort into ascending distance, so the points to drop end up
                            // at the tail.
                            for (int i = 0; i < list.Count - 1; i++)
                            {
                                for (int j = i + 1; j < list.Count; j++)
                                {
                                    if (list[i].distance > list[j].distance)
                                    {
                                        var temp = list[i];
                                        list[i] = list[j];
                                        list[j] = temp;
                                    }
                                }
                            }
                            // Keeps the first Count - ignoreNum points. For 20 points and
                            // ignoreNum 3, the 17 closest are fitted; if ignoreNum exceeds the
                            // count, the negative length throws and the outer catch fails the run.
                            var array1 = new double[list.Count - ignoreNum];
                            var array2 = new double[list.Count - ignoreNum];
                            for (int i = 0; i < list.Count - ignoreNum; i++)
                            {
                                array1[i] = (float)list[i].row;
                                array2[i] = (float)list[i].col;
                            }
                            // FitLine needs at least one point, so ignoreNum equal to the count
                            // also ends in the outer catch.
                            resultLine = FitLine(array1, array2);
                            ResultLineStartRow = resultLine.起点.X;
                            ResultLineStartCol = resultLine.起点.Y;
                            ResultLineEndRow = resultLine.终点.X;
                            ResultLineEndCol = resultLine.终点.Y;
                            // Angle uses the same AngleLx and AngleChange rule as the no-outlier
                            // branch.
                            HOperatorSet.AngleLx(ResultLineStartRow, ResultLineStartCol, ResultLineEndRow, ResultLineEndCol, out _angle);
                            _angle = _angle - AngleChange / 180 * Math.PI;
                            // The refitted line is drawn from its end points, since no contour
                            // exists for it.
                            if (displayLine)
                            {
                                if (UI_FindLine.Instance.Visible)
                                {
                                    UI_FindLine.Instance.hWindow_Final1.getHWindowControl().HalconWindow.SetColor("green");
                                    UI_FindLine.Instance.hWindow_Final1.getHWindowControl().HalconWindow.DispLine(resultLine.起点.X, resultLine.起点.Y, resultLine.终点.X, resultLine.终点.Y);
                                }
                                else
                                {
                                    if (Solution.starfrom)
                                    {
                                        if (Operatoolrun == false)//工具运行时，不刷新显示控件，如果要显示必须要先点运行步骤在点 工具运行
                                        {
                                            this.GetImageWindowControl().hwc_imageWindow.getHWindowControl().HalconWindow.SetColor("green");
                                            this.GetImageWindowControl().hwc_imageWindow.getHWindowControl().HalconWindow.DispLine(resultLine.起点.X, resultLine.起点.Y, resultLine.终点.X, resultLine.终点.Y);

                                        }

                                    }
                                }
                            }
                            // Kept points are drawn in amber and dropped points in red (orange on
                            // the main window), with the cross size scaled from GetPart.
                            if (displayFeature)
                            {
                                HTuple rowst1 = new HTuple();
                                HTuple colst1 = new HTuple();
                                for (int i = 0; i < list.Count - ignoreNum; i++)
                                {
                                    rowst1[i] = list[i].row;
                                    colst1[i] = list[i].col;
                                }
                                HXLDCont cross1 = new HXLDCont();
                                UI_FindLine.Instance.hWindow_Final1.getHWindowControl().HalconWindow.GetPart(out HTuple wMin, out HTuple hMin, out HTuple wMax, out HTuple hMax);
                                cross1.GenCrossContourXld(rowst1, colst1, (wMax - wMin) / 90d + 1, 0);
                                if (UI_FindLine.Instance.Visible)
                                {
                                    UI_FindLine.Instance.hWindow_Final1.DispObj(cross1, "#ffb529");
                                }
                                else
                                {
                                    if (Solution.starfrom)
                                    {
                                        if (Operatoolrun == false)//工具运行时，不刷新显示控件，如果要显示必须要先点运行步骤在点 工具运行
                                        {
                                            this.GetImageWindowControl().hwc_imageWindow.DispObj(cross1, "#ffb529");
                                        }

                                    }
                                }

                                HTuple rowst2 = new HTuple();
                                HTuple colst2 = new HTuple();
                                // Indexes the dropped points from 0 by subtracting the kept count;
                                // e.g. with 20 points and ignoreNum 3, list entries 17 to 19 go to
                                // positions 0 to 2.
                                for (int i = list.Count - ignoreNum; i < list.Count; i++)
                                {
                                    rowst2[i - (list.Count - ignoreNum)] = list[i].row;
                                    colst2[i - (list.Count - ignoreNum)] = list[i].col;
                                }
                                cross1.GenCrossContourXld(rowst2, colst2, (wMax - wMin) / 90d + 1, 0);
                                if (UI_FindLine.Instance.Visible)
                                {
                                    UI_FindLine.Instance.hWindow_Final1.DispObj(cross1, "red");
                                }
                                else
                                {
                                    if (Solution.starfrom)
                                    {
                                        if (Operatoolrun == false)//工具运行时，不刷新显示控件，如果要显示必须要先点运行步骤在点 工具运行
                                        {
                                            this.GetImageWindowControl().hwc_imageWindow.DispObj(cross1, "orange");
                                        }

                                    }
                                }
                            }
                        }
                        // Frees the model once the outputs of this iteration are taken.
                        hMetrologyModel.ClearMetrologyModel();

                    }
                    if (this.L_result.Count != 0)
                        this.L_result.Clear();
                    // Single output pose: the line midpoint rounded to 3 decimals, and the angle
                    // in radians. For start (100,200) and end (300,400), X is 200, Y is 300 and U
                    // is -0.785.
                    XYU xyr = new XYU();
                    xyr.Point.X = Math.Round((ResultLineStartRow + ResultLineEndRow) / 2, 3);
                    xyr.Point.Y = Math.Round((ResultLineStartCol + ResultLineEndCol) / 2, 3);
                    xyr.U = Math.Round(Angle, 3);
                    this.L_result.Add(xyr);
                    // The point-to-line distance is computed only when a pose is linked; it
                    // measures how far the linked point lies from the found line.
                    if (point1.Point.X != 0)
                    {
                        Distance = HMisc.DistancePl(point1.Point.X, point1.Point.Y, ResultLineStartRow, ResultLineStartCol, ResultLineEndRow, ResultLineEndCol);

                    }
                    // The UI shows the angle in degrees, e.g. -0.785 rad as -45.
                    UI_FindLine.Instance.tbx_resultStartRow.Value = ResultLineStartRow.ToString();
                    UI_FindLine.Instance.tbx_resultStartCol.Value = ResultLineStartCol.ToString();
                    UI_FindLine.Instance.tbx_resultEndRow.Value = ResultLineEndRow.ToString();
                    UI_FindLine.Instance.tbx_resultEndCol.Value = ResultLineEndCol.ToString();
                    UI_FindLine.Instance.Anglenum.Value = (Math.Round((Angle * 180 / Math.PI), 3)).ToString();
                    // Outputs for downstream modules. X values are rows and Y values are columns,
                    // matching the field names used here.
                    base.AddOutPutParam("点位置", DataType.坐标.ToString(), L_result[0]);
                    base.AddOutPutParam("点位置集合", DataType.坐标.ToString(), L_result);
                    base.AddOutPutParam("直线", DataType.直线.ToString(), resultLine);
                    base.AddOutPutParam("起点X", DataType.浮点.ToString(), ResultLineStartRow);
                    base.AddOutPutParam("起点Y", DataType.浮点.ToString(), ResultLineStartCol);
                    base.AddOutPutParam("终点X", DataType.浮点.ToString(), ResultLineEndRow);
                    base.AddOutPutParam("终点Y", DataType.浮点.ToString(), ResultLineEndCol);
                    base.AddOutPutParam("角度", DataType.浮点.ToString(), Angle);
                    base.AddOutPutParam("中点X", DataType.浮点.ToString(), (ResultLineStartRow + ResultLineEndRow) / 2);
                    base.AddOutPutParam("中点Y", DataType.浮点.ToString(), (ResultLineStartCol + ResultLineEndCol) / 2);
                    base.AddOutPutParam("点线距离", DataType.浮点.ToString(), Distance);

                    // A fresh CommonResult for each run carries the midpoint and angle into the
                    // job's result dictionary.
                    commonResult = new CommonResult();
                    commonResult.ProjectId = base.ModuleParam.ProjectID;
                    commonResult.Tooltype = base.ModuleParam.tooltype;
                    commonResult.Q_ROW = (ResultLineStartRow + ResultLineEndRow) / 2;
                    commonResult.Q_COL = (ResultLineStartCol + ResultLineEndCol) / 2;
                    commonResult.Q_Angle = Angle;
                    ResultsList.Add(commonResult);
                    // Reassigns the dictionary entry, so it refers to this run's list even when an
                    // earlier entry held a different list object.
                    unitCell.ResultsDic[base.ModuleParam.ModuleName] = ResultsList;
                    base.AddOutPutParam("模块运行状态", DataType.布尔.ToString(), true);
                    return true;

                }
                else
                {
                    RunStatic = false;
                    return false;
                }


            }
            catch (Exception ex)
            {
                // Any exception in the run is published as a false status and logged.
                base.AddOutPutParam("模块运行状态", DataType.布尔.ToString(), false);
                Log.SaveError(ex);
                RunStatic = false;
                return false;
            }
        }
        /// <summary>
        /// 获取直线方程
        /// </summary>
        /// <param name="x1">X坐标1</param>
        /// <param name="y1">Y坐标1</param>
        /// <param name="x2">X坐标2</param>
        /// <param name="y2">Y坐标2</param>
        /// <returns></returns>
        public static (double A, double B, double C) GetLineEquationCoefficients(double x1, double y1, double x2, double y2)
        {
            // Coefficients of A·x + B·y + C = 0 through two points. For (0,0) and (2,2), A = 2, B
            // = -2 and C = 0.
            double A = y2 - y1;
            double B = x1 - x2;
            // Identical points give A = B = 0 and C = 0, which describes no line.
            double C = x2 * y1 - x1 * y2;

            return (A, B, C);
        }

        /// <summary>
        /// 计算点到直线距离(AX+BY+C=0)
        /// </summary>
        /// <param name="A"></param>
        /// <param name="B"></param>
        /// <param name="C"></param>
        /// <param name="x0"></param>
        /// <param name="y0"></param>
        /// <returns></returns>
        public static double CalculateDistanceFromPointToLine(double A, double B, double C, double x0, double y0)
        {
            // Point-to-line distance |A·x0 + B·y0 + C| / √(A² + B²). With the line from (0,0) to
            // (2,2) and point (0,2), this is 4 / 2.828 ≈ 1.414. A = B = 0 gives 0/0, which is NaN
            // for doubles.
            return Math.Abs(A * x0 + B * y0 + C) / Math.Sqrt(A * A + B * B);
        }


        /// <summary>
        /// 擦除与画图
        /// </summary>
        /// <param name="sender"></param>
        internal void Work(object sender)
        {
            // Interactive brush editing of final_region, with a live caliper preview. radioButton2
            // paints (union) and radioButton3 erases (difference), and a left click applies the
            // brush at the mouse position. The loop runs while drawMode is true, and the finally
            // block always redraws, leaves draw mode and clears the model.
            try
            {
                // The sender must be a RadioButton; its Name selects painting or erasing below.
                string sendername = ((RadioButton)sender).Name;
                UI_FindLine.Instance.hWindow_Final1.DrawModel = true;
                UI_FindLine.Instance.hWindow_Final1.Focus();
                int button;
                int outputRow = -1, outputCol = -1;
                HTuple brush_regionRow, brush_regionCol;
                HHomMat2D hHomMat2D = new HHomMat2D();
                HRegion hRegionfinal = new HRegion();
                newExpectLineStartRow.Clear();
                newExpectLineStartCol.Clear();
                newExpectLineEndRow.Clear();
                newExpectLineEndCol.Clear();
                // With an image, the ROI line is always transformed from the template to point1;
                // when both poses are zero the transform is the identity.
                if (Image != null)
                {
                    HOperatorSet.VectorAngleToRigid(templatePose[0].Point.X, templatePose[0].Point.Y, templatePose[0].U, point1.Point.X, point1.Point.Y, point1.U, out HTuple homMat2D);
                    HOperatorSet.AffineTransPixel(homMat2D, L_regions[0].getRowsData()[7], L_regions[0].getColsData()[7], out HTuple newExpectLineStartRow1, out HTuple newExpectLineStartCol1);
                    HOperatorSet.AffineTransPixel(homMat2D, L_regions[0].getRowsData()[9], L_regions[0].getColsData()[9], out HTuple newExpectLineEndRow1, out HTuple newExpectLineEndCol1);
                    newExpectLineStartRow.Add(newExpectLineStartRow1);
                    newExpectLineStartCol.Add(newExpectLineStartCol1);
                    newExpectLineEndRow.Add(newExpectLineEndRow1);
                    newExpectLineEndCol.Add(newExpectLineEndCol1);
                }
                else
                {
                    newExpectLineStartRow.Clear();
                    newExpectLineStartCol.Clear();
                    newExpectLineEndRow.Clear();
                    newExpectLineEndCol.Clear();
                    newExpectLineStartRow.Add(L_regions[0].getRowsData()[7]);
                    newExpectLineStartCol.Add(L_regions[0].getColsData()[7]);
                    newExpectLineEndRow.Add(L_regions[0].getRowsData()[9]);
                    newExpectLineEndCol.Add(L_regions[0].getColsData()[9]);
                }
                // The model handle is kept in the handleIDs field so the loop and the finally
                // block share it.
                HOperatorSet.CreateMetrologyModel(out handleIDs);
                HOperatorSet.GetImageSize(Image, out HTuple width, out HTuple height);
                HOperatorSet.SetMetrologyModelImageSize(handleIDs, width[0], height[0]);
                // measure_length2 is not set afterwards, so here it keeps the value given in this
                // call; ShowContour and ExeModule apply Length1 instead.
                HOperatorSet.AddMetrologyObjectLineMeasure(
                                               handleIDs,
                                              newExpectLineStartRow[0],
                                              newExpectLineStartCol[0],
                                              newExpectLineEndRow[0],
                                              newExpectLineEndCol[0],
                                        50, 20, 1, 30,
                                       new HTuple(), new HTuple(), out HTuple row);
                HOperatorSet.SetMetrologyObjectParam(handleIDs, "all", "measure_transition", this.polarity);
                HOperatorSet.SetMetrologyObjectParam(handleIDs, "all", "num_measures", this.cliperNum);
                HOperatorSet.SetMetrologyObjectParam(handleIDs, "all", "measure_length1", this.Length);
                HOperatorSet.SetMetrologyObjectParam(handleIDs, "all", "measure_threshold", this.threshold);
                HOperatorSet.SetMetrologyObjectParam(handleIDs, "all", "measure_select", this.edgeSelect);
                HOperatorSet.SetMetrologyObjectParam(handleIDs, "all", "min_score", this.minScore);
                // Initial measurement with the current mask before the brush loop starts.
                if (final_region != null)
                {
                    HOperatorSet.GetImageSize(Image, out HTuple imgW, out HTuple imgH);
                    HOperatorSet.GenRectangle1(out HObject rec, 0, 0, imgH, imgW);
                    HOperatorSet.Difference(rec, final_region, out rec);
                    HOperatorSet.ReduceDomain(Image, rec, out HObject imgR);
                    HOperatorSet.ApplyMetrologyModel(imgR, handleIDs);

                }
                else
                {
                    HOperatorSet.ApplyMetrologyModel(Image, handleIDs);

                }

                try
                {
                    // Returns from here still pass through the finally block, which clears the
                    // model and resets draw mode.
                    if (!(brush_region.IsInitialized()))
                    {
                        MessageBox.Show("请先设置笔刷");
                        return;
                    }
                    // The brush centre is the anchor that is moved onto the mouse position on each
                    // pass.
                    brush_region.AreaCenter(out brush_regionRow, out brush_regionCol);
                    UI_FindLine.Instance.hWindow_Final1.ClearWindow();
                    UI_FindLine.Instance.hWindow_Final1.HobjectToHimage(Image);
                    UI_FindLine.Instance.hWindow_Final1.DispObj(final_region);
                    // Lets the window repaint the image and mask before the loop starts.
                    Application.DoEvents();
                    // Sets the brush colour per mode; erasing requires an existing initialized
                    // mask.
                    switch (sendername)
                    {
                        case "radioButton2":
                            UI_FindLine.Instance.hWindow_Final1.getHWindowControl().HalconWindow.SetColor("blue");
                            break;
                        case "radioButton3":
                            UI_FindLine.Instance.hWindow_Final1.getHWindowControl().HalconWindow.SetColor("red");
                            if (!(final_region.IsInitialized()))
                            {
                                MessageBox.Show("请先使用画出合适区域,再使用擦除功能");
                                return;
                            }
                            break;
                        default:
                            MessageBox.Show("设置错误");
                            return;
                    }
                    button = 0;
                    // Application.DoEvents on each pass lets pending UI events run, the only way
                    // drawMode can change while the loop spins.
                    while (drawMode)
                    {
                        Application.DoEvents();
                        outputRow = -1;
                        outputCol = -1;
                        try
                        {
                            // The mouse position and pressed button are read from the HALCON
                            // window; -1 stays in the coordinates when the call fails.
                            UI_FindLine.Instance.hWindow_Final1.getHWindowControl().HalconWindow.GetMposition(out outputRow, out outputCol, out button);
                        }
                        catch (HalconException)
                        {
                            // GetMposition throws when the pointer is outside the window; the mask
                            // is then redrawn in yellow and the brush is not moved.
                            try
                            {
                                UI_FindLine.Instance.hWindow_Final1.getHWindowControl().HalconWindow.SetColor("yellow");
                                UI_FindLine.Instance.hWindow_Final1.getHWindowControl().HalconWindow.DispObj(final_region);
                                
                            }
                            catch
                            {

                            }

                        }
                        // Graphics flushing is turned off while the frame is rebuilt and turned
                        // back on once the brush is drawn, which keeps the redraw from flickering.
                        HOperatorSet.SetSystem("flush_graphic", "false");
                        HOperatorSet.DispObj(Image, UI_FindLine.Instance.hWindow_Final1.getHWindowControl().HalconWindow);
                        if (final_region == null)
                        {
                            final_region = new HRegion();
                        }
                        // Re-measures against the current mask so the calipers, crosses and line
                        // update while painting; errors are ignored so the loop keeps running.
                        if (final_region.IsInitialized())
                        {
                            try
                            {
                                HOperatorSet.GetImageSize(Image, out HTuple imgW, out HTuple imgH);
                                HOperatorSet.GenRectangle1(out HObject rec, 0, 0, imgH, imgW);
                                HOperatorSet.Difference(rec, final_region, out rec);
                                HOperatorSet.ReduceDomain(Image, rec, out HObject imgR);
                                HOperatorSet.ApplyMetrologyModel(imgR, handleIDs);

                                HOperatorSet.GetMetrologyObjectMeasures(out HObject caliperContours, handleIDs, "all", "all", out HTuple rowst, out HTuple colst);
                                UI_FindLine.Instance.hWindow_Final1.getHWindowControl().HalconWindow.GetPart(out HTuple wMin, out HTuple hMin, out HTuple wMax, out HTuple hMax);
                                HOperatorSet.GenCrossContourXld(out HObject cross, rowst, colst, (wMax - wMin) / 90d + 1, 0);
                                UI_FindLine.Instance.hWindow_Final1.DispObj(caliperContours, "blue");
                                UI_FindLine.Instance.hWindow_Final1.DispObj(cross, "orange");
                                HOperatorSet.GetMetrologyObjectResultContour(out HObject hObject, handleIDs, "all", "all", 1.5);
                                UI_FindLine.Instance.hWindow_Final1.DispObj(hObject, "green");
                            }
                            catch
                            {

                            }
                        }
                        // Only a valid mouse position moves and draws the brush.
                        if ((outputRow >= 0) && (outputCol >= 0))
                        {
                            // Translation only: both angles are 0, so the brush keeps its shape
                            // and is shifted from its centre to the mouse.
                            hHomMat2D.VectorAngleToRigid(brush_regionRow, brush_regionCol, 0, outputRow, outputCol, 0);
                            hRegionfinal = brush_region.AffineTransRegion(hHomMat2D, "nearest_neighbor");
                            UI_FindLine.Instance.hWindow_Final1.getHWindowControl().HalconWindow.SetColor("yellow");
                            UI_FindLine.Instance.hWindow_Final1.getHWindowControl().HalconWindow.SetLineStyle(new HTuple());
                            UI_FindLine.Instance.hWindow_Final1.getHWindowControl().HalconWindow.DispObj(hRegionfinal);

                            HOperatorSet.SetSystem("flush_graphic", "true");
                            // Button value 1 is the left mouse button; other buttons only move the
                            // brush preview.
                            if (button == 1)
                            {
                                switch (sendername)
                                {
                                    case "radioButton2":
                                        if (final_region.IsInitialized())
                                        {
                                            // The union becomes the new mask and the old region is
                                            // disposed to release its HALCON memory.
                                            var hRegiontemp = final_region.Union2(hRegionfinal);
                                            final_region.Dispose();
                                            final_region = hRegiontemp;
                                        }
                                        else
                                        {
                                            final_region = new HRegion(hRegionfinal);
                                        }
                                        break;
                                    case "radioButton3":
                                        // Erasing cuts the brush from the mask; the old region is
                                        // disposed for the same reason.
                                        var hRegiontemp1 = final_region.Difference(hRegionfinal);
                                        final_region.Dispose();
                                        final_region = hRegiontemp1;
                                        break;
                                    default:
                                        MessageBox.Show("设置错误");
                                        return;
                                }
                            }
                        }
                    }
                }
                catch (HalconException HDevExpDefaultException1)
                {
                    // The rethrown HALCON error runs the finally block and is then logged by the
                    // outer catch.
                    throw HDevExpDefaultException1;
                }
                finally
                {
                    // Flushing must be switched back on, otherwise later drawing in the window
                    // would not appear.
                    HOperatorSet.SetSystem("flush_graphic", "true");
                    UI_FindLine.Instance.hWindow_Final1.HobjectToHimage(Image);

                    UI_FindLine.Instance.hWindow_Final1.DispObj(final_region, "blue");
                    UI_FindLine.Instance.hWindow_Final1.DrawModel = false;

                    HOperatorSet.ClearMetrologyModel(handleIDs);

                }



            }
            catch (Exception ex)
            {
                Log.SaveError(ex);

            }

        }
        /// <summary>
        /// Before serialization, brush_region and final_region are set to null when not
        /// initialized, so only initialized regions are written. After loading they can therefore
        /// be null; Drawregionm and ExeModule check for that.
        /// </summary>
        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            if ((brush_region != null && !brush_region.IsInitialized()))
            {
                brush_region = null;
            }
            if ((final_region != null && !final_region.IsInitialized()))
            {
                final_region = null;
            }
        }
        /// <summary>
        /// L_result is not serialized and field initializers do not run on deserialization, so it
        /// is recreated here; other non-serialized fields such as ResultsList are recreated where
        /// they are used.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            if (L_result == null) L_result = new List<XYU>();
        }



    }
}
