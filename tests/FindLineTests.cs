/*
 * Runs the find-line step through the program's real windows and shared static state on a drawn
 * image with one vertical dark-to-bright edge. Each test calls Start, which resets the static
 * language, dialog instance and working folder and then rebuilds the program with a fresh image
 * and a single step. Results are read back from Solution.jobs[0].outputs, whose keys are "step
 * name.output name", and messages are read from the output window's list. Parallel runs are
 * switched off because every test reads and writes the same static objects.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using HalconDotNet;
using Xunit;
using ViewWindow.Model;
using ZenviNo;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The jobs of the find-line step, run through the program's own windows and classes on a
/// drawn 400 x 300 image: dark left of column `edge`, bright right of it.
/// </summary>
public class FindLineTests
{
    /// <summary>
    /// The expected values come from these sizes: H/4 = 75, W/4 = 100, H/20 = 15 and W/6 ≈ 66.67.
    /// </summary>
    private const int W = 400, H = 300;
    private UI_Tool ui;

    /// <summary>
    /// Paints grey (40,40,40) and then white from column edge to the right, so the only transition
    /// is dark to bright at column edge. extra draws on top of that. Every call overwrites the same
    /// temp PNG before it is loaded.
    /// </summary>
    private static HImage Draw(int edge, Action<Graphics> extra = null)
    {
        using (Bitmap bitmap = new Bitmap(W, H))
        using (Graphics graphics = Graphics.FromImage(bitmap))
        {
            graphics.Clear(Color.FromArgb(40, 40, 40));
            graphics.FillRectangle(Brushes.White, edge, 0, W - edge, H);
            extra?.Invoke(graphics);
            string path = Path.Combine(Path.GetTempPath(), "findline-test.png");
            bitmap.Save(path, ImageFormat.Png);
            return new HImage(path);
        }
    }

    private FindLine Start(int edge = 100, Action<Graphics> extra = null)
    {
        // Relative paths now resolve under the temp folder, and this includes the solution that
        // SaveSolution and OpenSolution write and read.
        Environment.CurrentDirectory = Path.GetTempPath();
        Machine.language = Language.Chinese;
        // Clearing the static dialog keeps a dialog from an earlier test from being reused.
        UI_FindLine.Instance = null;
        ui = Program.Start(Draw(edge, extra));
        return (FindLine)ui.AddStep("直线工具");
    }

    private static object Output(string link)
    {
        // Returns null, rather than throwing, when the step did not publish that key.
        return Solution.jobs[0].outputs.TryGetValue(link, out var output) ? output.Item2 : null;
    }

    private static string[] Messages()
    {
        var items = UI_Out.M_instance.listView1.Items;
        string[] texts = new string[items.Count];
        for (int i = 0; i < texts.Length; i++) texts[i] = items[i].Text;
        return texts;
    }

    private static void SetImage(int edge)
    {
        // Replaces the image under the key the step links to by default, so the next RunJob sees
        // the edge in its new column.
        Solution.jobs[0].outputs["流程1.图像"] = Tuple.Create("图像", (object)Draw(edge));
    }

    [Fact]
    public void AddStepLinksTheImageAndPlacesTheRectangle()
    {
        FindLine step = Start();
        Assert.Equal("直线工具1", step.ModuleParam.ModuleName);
        Assert.Equal("流程1.图像", step.Linkstring);
        HTuple model = step.L_regions[0].getModelData();
        // The rectangle is centred at row 75, column 100 with phi 0. length1 = 15 runs along the
        // columns, 85..115, across the edge, and length2 ≈ 66.67 runs along the rows,
        // 8.33..141.67.
        Assert.Equal(new[] { H / 4d, W / 4d, 0, H / 20d, W / 6d }, new[] { model[0].D, model[1].D, model[2].D, model[3].D, model[4].D });
        Assert.InRange(step.brush_region.Area.D, 2700, 2950);
        Assert.Equal(0, step.final_region.Area.Length);
    }

    [Fact]
    public void RunPublishesTheEdgeAndNegativePolarityFindsNothing()
    {
        FindLine step = Start();
        Assert.True(step.ExeModule());
        // Y holds the column, so the edge at column 100 gives Y 100. X holds the row and spans 75
        // ± 66.67, that is 8.33 to 141.67.
        Assert.Equal(100, (double)Output("直线工具1.起点Y"), 1.0);
        Assert.Equal(100, (double)Output("直线工具1.终点Y"), 1.0);
        Assert.Equal(H / 4d - W / 6d, (double)Output("直线工具1.起点X"), 1.0);
        Assert.Equal(H / 4d + W / 6d, (double)Output("直线工具1.终点X"), 1.0);
        XYU point = (XYU)Output("直线工具1.点位置");
        Assert.Equal(H / 4d, point.Point.X, 1.0);
        Assert.Equal(100, point.Point.Y, 1.0);
        Assert.Equal(-Math.PI / 2, (double)Output("直线工具1.角度"), 2);
        Assert.True((bool)Output("直线工具1.模块运行状态"));
        Assert.Equal(100, double.Parse(UI_FindLine.Instance.tbx_resultEndCol.Value), 1.0);
        Assert.Single(Solution.jobs[0].ResultsDic["直线工具1"]);

        // The drawn edge only goes dark to bright, so with negative polarity no edge is found and
        // the run fails.
        step.polarity = "negative";
        Assert.False(step.ExeModule());
    }

    [Fact]
    public void OutlierRemovalFitsTheEdgeWithoutTheStrayPoints()
    {
        // Three small bright spots left of the edge, each seen by one caliper only.
        FindLine step = Start(100, g =>
        {
            // With 20 calipers spread over rows 8.33..141.67, the spacing is 133.33/19 ≈ 7.02. For
            // caliper 3 the centre row is 8.33 + 21.05 ≈ 29.4, which rounds to 29, so the spot
            // covers rows 28..30 and columns 88..90.
            foreach (int caliper in new[] { 3, 9, 15 })
                g.FillRectangle(Brushes.White, 88, (int)Math.Round(H / 4d - W / 6d + caliper * (W / 3d) / 19) - 1, 3, 3);
        });
        step.threshold = 10;
        step.ignoreNum = 3;
        Assert.True(step.ExeModule());
        QLine line = (QLine)Output("直线工具1.直线");
        Assert.Equal(100, line.起点.Y, 1.0);
        Assert.Equal(100, line.终点.Y, 1.0);
        Assert.Equal(Math.Round(line.起点.X, 3), (double)Output("直线工具1.起点X"));
        Assert.Equal(Math.Round(line.终点.Y, 3), (double)Output("直线工具1.终点Y"));
        // Only the size of the angle is checked, so the test passes whichever way the fitted line
        // points.
        Assert.Equal(Math.PI / 2, Math.Abs((double)Output("直线工具1.角度")), 2);
        Assert.Equal(100, ((XYU)Output("直线工具1.点位置")).Point.Y, 1.0);
    }

    [Fact]
    public void FollowingStepMovesWithTheLinkedPose()
    {
        // The leader searches 60..140, the follower only 95..105 unless it follows.
        FindLine leader = Start();
        ((ROIRectangle2)leader.L_regions[0]).Lenth1 = 40;
        FindLine follower = (FindLine)ui.AddStep("直线工具");
        ((ROIRectangle2)follower.L_regions[0]).Lenth1 = 5;
        // The follower links to the point the leader publishes.
        follower.Linkstring0 = "直线工具1.点位置";
        Assert.True(leader.ExeModule());
        follower.GetImage();
        follower.DataUp();
        // Both edges lie outside the follower's own 95..105 range. Finding them as step 2's Y
        // shows that the follower's rectangle moved with the leader's point.
        foreach (int edge in new[] { 130, 115 })
        {
            SetImage(edge);
            Assert.True(ui.RunJob());
            Assert.Equal(edge, (double)Output("直线工具2.起点Y"), 1.0);
        }

        // The link names a step that does not exist. The run logs "链接模块不存在", clears the link and
        // empties the dialog's link box.
        follower.Linkstring0 = "直线工具9.点位置";
        follower.ExeModule();
        Assert.Contains("链接模块不存在", Messages());
        Assert.Null(follower.Linkstring0);
        Assert.Equal("", UI_FindLine.Instance.linkControls2.Text);
    }

    [Fact]
    public void MaskedCalipersAreLeftOut()
    {
        FindLine step = Start();
        Assert.True(step.ExeModule());
        var all = (System.Collections.Generic.List<HXLD>)Output("直线工具1.识别点");
        // The mask covers rows 0..55 and columns 80..120. The calipers under it are dropped, but
        // the fit still lands on column 100.
        step.final_region.GenRectangle1(0, 80, 55, 120);
        Assert.True(step.ExeModule());
        var masked = (System.Collections.Generic.List<HXLD>)Output("直线工具1.识别点");
        Assert.Equal(20, all[0].CountObj());
        Assert.Equal(12, masked[0].CountObj());
        Assert.Equal(100, (double)Output("直线工具1.起点Y"), 1.0);

        // A mask along the left edge keeps the calipers where they were.
        step.final_region.GenRectangle1(0, 0, H - 1, 50);
        Assert.True(step.ExeModule());
        Assert.Equal(100, (double)Output("直线工具1.起点Y"), 1.0);
    }

    [Fact]
    public void DialogShowsTheStepAndItsControlsSetIt()
    {
        FindLine step = Start();
        ui.OpenStep(0);
        UI_FindLine dialog = UI_FindLine.Instance;
        Assert.Equal(20, dialog.tbx_caliperNum.Value);
        Assert.Equal("positive", dialog.cbx_polarity.SelectedItem);
        // The box shows (int)(H/20) = 15, which is the length1 that AddStep placed.
        Assert.Equal((int)(H / 20d), dialog.numericUpDown3.Value);
        dialog.numericUpDown3.Value = 30;
        Assert.Equal(30, step.Length);
        // One caliper cannot fit a line. Setting it logs "参数不对", and the next run fails.
        dialog.tbx_caliperNum.Value = 1;
        Assert.Equal(1, step.cliperNum);
        Assert.Contains("参数不对", Messages());
        Assert.False(step.ExeModule());
        // Hiding the dialog stops it from staying on screen into later tests.
        dialog.Hide();
    }

    [Fact]
    public void SavedSolutionOpensWithItsStepsAndRunsAgain()
    {
        FindLine step = Start();
        step.cliperNum = 12;
        step.final_region = new HRegion();
        Assert.True(ui.RunJob());
        double end = (double)Output("直线工具1.终点X");
        ui.SaveSolution();

        // Start(200) rebuilds the program, and OpenSolution then replaces its job with the saved
        // one.
        Start(200);
        UI_FindLine.Instance = null;
        ui.OpenSolution();
        // Because the dialog was cleared, the reopened job reports "未实例，需要重新配置参数" and fails until
        // a UI_FindLine is created.
        Assert.False(ui.RunJob());
        Assert.Contains("未实例，需要重新配置参数", Messages());

        new UI_FindLine();
        Assert.True(ui.RunJob());
        FindLine opened = (FindLine)Solution.jobs[0].tools[0];
        Assert.Equal(12, opened.cliperNum);
        // The reopened step keeps cliperNum and its rectangle, but final_region comes back null.
        Assert.Null(opened.final_region);
        Assert.Equal(W / 6d, opened.L_regions[0].getModelData()[4].D, 3);
        Assert.Equal(end, (double)Output("直线工具1.终点X"));
    }

    private class StarfromProbe : ToolBase
    {
        public bool seen;

        public override bool ExeModule()
        {
            return seen = Solution.starfrom;
        }
    }

    [Fact]
    public void JobRunFromTheMainWindowRunsEachStepWithStarfrom()
    {
        Start();
        StarfromProbe probe = new StarfromProbe { ModuleParam = { ModuleName = "探针" } };
        Solution.jobs[0].tools.Add(probe);
        Assert.True(ui.RunJob());
        Assert.True(probe.seen);
        Assert.False(Solution.starfrom);
        Assert.NotNull(Output("直线工具1.直线"));
    }

    [Fact]
    public void WithoutImageTheRunFailsInTheChosenLanguage()
    {
        Start();
        Solution.jobs[0].outputs.Clear();
        FindLine step = new FindLine();
        // A FindLine built directly has length1 160, not the H/20 that AddStep sets from the
        // image.
        Assert.Equal(160, step.L_regions[0].getModelData()[3].D);
        Assert.False(step.ExeModule());
        Assert.Contains("输入图像有误", Messages());
        // The message text follows Machine.language. The language is put back afterwards because
        // it is static and later tests expect Chinese.
        Machine.language = Language.English;
        Assert.False(step.ExeModule());
        Assert.Contains("Input image error", Messages());
        Machine.language = Language.Chinese;
    }

    [Fact]
    public void LineHelpersAndClearmemory()
    {
        // For (0,0)–(3,4) the coefficients are a = 4, b = -3, c = 0, which gives 4x − 3y = 0. The
        // distance of (3,0) is |4·3| / √(16+9) = 12/5 = 2.4.
        var (a, b, c) = FindLine.GetLineEquationCoefficients(0, 0, 3, 4);
        Assert.Equal((4d, -3d, 0d), (a, b, c));
        Assert.Equal(2.4, FindLine.CalculateDistanceFromPointToLine(a, b, c, 3, 0), 9);
        Assert.True(Start().Clearmemory());
    }
}
