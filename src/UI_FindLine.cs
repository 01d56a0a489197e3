/*
 * Parameter dialog for FindLine modules, with one shared instance. ShowStep binds a module, copies
 * its two links into the link boxes, and lets the module fill the other controls. While that
 * happens, the loading flag stops change handlers from writing back. Afterwards each control
 * change writes one module field and redraws the preview through ShowContour, logging any
 * exception. Link boxes instead reload the input image when they lose focus. Closing only hides
 * the form and turns off brush drawing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ViewWindow;
using ViewWindow.Model;

namespace ZenviNo
{
    /// <summary>
    /// 直线工具的参数界面。每个参数控件修改模块的对应字段并重新预览。
    /// </summary>
    public class UI_FindLine : Form
    {
        /// <summary>
        /// Set by the constructor. UI_Tool creates the dialog only while this is null, and reuses
        /// it afterwards.
        /// </summary>
        public static UI_FindLine Instance;
        internal FindLine tool;
        /// <summary>
        /// True only while ShowStep's LoadFrom call runs.
        /// </summary>
        private bool loading;

        public HWindow_Final hWindow_Final1;
        public List<ROI> regions;
        public LinkControl linkControls1, linkControls2;
        public ComboBox cbx_edgeSelect, cbx_polarity;
        public NumericUpDown tbx_caliperNum, tbx_threshold, numericUpDown2, numericUpDown3, textBox2;
        public DoubleUpDown numericUpDown1, txbAngleChange;
        public CheckBox checkBox1, checkBox2, checkBox3;
        public ResultBox tbx_resultStartRow, tbx_resultStartCol, tbx_resultEndRow, tbx_resultEndCol, Anglenum;
        public RadioButton radioButton1, radioButton2, radioButton3;
        private TableLayoutPanel table;

        public UI_FindLine()
        {
            InitializeComponent();
            Instance = this;
            // Leave fires once when the box loses focus, so the image reloads after editing rather
            // than on every keystroke. An empty box stores null.
            linkControls1.Leave += (s, e) => SetLink(() => tool.Linkstring = linkControls1.Text == "" ? null : linkControls1.Text);
            linkControls2.Leave += (s, e) => SetLink(() => tool.Linkstring0 = linkControls2.Text == "" ? null : linkControls2.Text);
            cbx_edgeSelect.SelectedIndexChanged += (s, e) => Set(() => tool.edgeSelect = (string)cbx_edgeSelect.SelectedItem);
            cbx_polarity.SelectedIndexChanged += (s, e) => Set(() => tool.polarity = (string)cbx_polarity.SelectedItem);
            tbx_caliperNum.ValueChanged += (s, e) => Set(() => tool.cliperNum = (int)tbx_caliperNum.Value);
            tbx_threshold.ValueChanged += (s, e) => Set(() => tool.threshold = (int)tbx_threshold.Value);
            numericUpDown2.ValueChanged += (s, e) => Set(() => tool.Length1 = (int)numericUpDown2.Value);
            // Writes straight into the first ROI, cast to ROIRectangle2. An empty list or another
            // ROI type throws, and Set logs the exception.
            numericUpDown3.ValueChanged += (s, e) => Set(() => ((ROIRectangle2)tool.L_regions[0]).Lenth1 = (double)numericUpDown3.Value);
            textBox2.ValueChanged += (s, e) => Set(() => tool.ignoreNum = (int)textBox2.Value);
            numericUpDown1.ValueChanged += (s, e) => Set(() => tool.minScore = numericUpDown1.Value);
            txbAngleChange.ValueChanged += (s, e) => Set(() => tool.AngleChange = txbAngleChange.Value);
            checkBox1.CheckedChanged += (s, e) => Set(() => tool.displayCaliper = checkBox1.Checked);
            checkBox2.CheckedChanged += (s, e) => Set(() => tool.displayFeature = checkBox2.Checked);
            checkBox3.CheckedChanged += (s, e) => Set(() => tool.displayLine = checkBox3.Checked);
            // Stopping the brush needs no preview, so it bypasses Set. The other two buttons start
            // drawing through Brush.
            radioButton1.CheckedChanged += (s, e) => { if (tool != null && radioButton1.Checked) tool.drawMode = false; };
            radioButton2.CheckedChanged += Brush;
            radioButton3.CheckedChanged += Brush;
            FormClosing += (s, e) =>
            {
                // Cancelling the close keeps the single instance alive for the next ShowStep.
                e.Cancel = true;
                if (tool != null) tool.drawMode = false;
                Hide();
            };
        }

        private void InitializeComponent()
        {
            hWindow_Final1 = new HWindow_Final { Dock = DockStyle.Fill };
            table = new TableLayoutPanel { Dock = DockStyle.Right, Width = 320, ColumnCount = 2, AutoScroll = true };
            Row("输入图像", linkControls1 = new LinkControl { DataType = DataType.图像 });
            Row("跟随位置", linkControls2 = new LinkControl { DataType = DataType.坐标 });
            Row("边缘选择", cbx_edgeSelect = Choice("first", "last", "all"));
            Row("极性", cbx_polarity = Choice("positive", "negative", "all"));
            Row("卡尺数量", tbx_caliperNum = new NumericUpDown { Maximum = 1000 });
            Row("阈值", tbx_threshold = new NumericUpDown { Maximum = 255 });
            Row("卡尺宽度", numericUpDown2 = new NumericUpDown { Maximum = 1000 });
            Row("卡尺长度", numericUpDown3 = new NumericUpDown { Maximum = 10000 });
            Row("剔除点数", textBox2 = new NumericUpDown { Maximum = 1000 });
            Row("最小得分", numericUpDown1 = new DoubleUpDown { Maximum = 1, DecimalPlaces = 2, Increment = 0.05m });
            Row("角度补偿", txbAngleChange = new DoubleUpDown { Minimum = -360, Maximum = 360, DecimalPlaces = 2 });
            Row("显示卡尺", checkBox1 = new CheckBox());
            Row("显示测点", checkBox2 = new CheckBox());
            Row("显示直线", checkBox3 = new CheckBox());
            Row("编辑卡尺", MakeButton("编辑", () => tool.EditCaliper()));
            Row("屏蔽区域", MakeButton("绘制", () => tool.Drawregionm()));
            Row("跟随模板", MakeButton("设为模板", () => tool.DataUp()));
            Row("笔刷", radioButton1 = new RadioButton { Name = "radioButton1", Text = "停止", Checked = true });
            Row("", radioButton2 = new RadioButton { Name = "radioButton2", Text = "涂抹" });
            Row("", radioButton3 = new RadioButton { Name = "radioButton3", Text = "擦除" });
            Row("运行模块", MakeButton("运行", Run));
            Row("起点X", tbx_resultStartRow = new ResultBox { ReadOnly = true });
            Row("起点Y", tbx_resultStartCol = new ResultBox { ReadOnly = true });
            Row("终点X", tbx_resultEndRow = new ResultBox { ReadOnly = true });
            Row("终点Y", tbx_resultEndCol = new ResultBox { ReadOnly = true });
            Row("角度", Anglenum = new ResultBox { ReadOnly = true });
            Controls.Add(hWindow_Final1);
            Controls.Add(table);
            Text = "直线工具";
            ClientSize = new System.Drawing.Size(1000, 680);
        }

        /// <summary>
        /// The table has two columns, so each label and control pair fills one row.
        /// </summary>
        private void Row(string label, Control control)
        {
            table.Controls.Add(new Label { Text = label, AutoSize = true });
            table.Controls.Add(control);
        }

        private static ComboBox Choice(params string[] items)
        {
            ComboBox box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            box.Items.AddRange(items);
            return box;
        }

        private Button MakeButton(string text, Action click)
        {
            Button button = new Button { Text = text };
            // Every button does nothing until ShowStep has bound a module, which also keeps Run
            // and the module calls from seeing a null tool.
            button.Click += (s, e) => { if (tool != null) click(); };
            return button;
        }

        /// <summary>
        /// 显示模块：控件取模块的参数，随后预览
        /// </summary>
        internal void ShowStep(FindLine step)
        {
            tool = step;
            // regions refers to the module's own list rather than a copy, so ROI edits through
            // either name change the same list.
            regions = step.L_regions;
            linkControls1.Text = step.Linkstring;
            linkControls2.Text = step.Linkstring0;
            Show();
            hWindow_Final1.viewWindow.displayROI(step.L_regions);
            // Without this flag, each control that LoadFrom updates would fire its handler, write
            // the value back and redraw the preview once per control.
            loading = true;
            step.LoadFrom();
            loading = false;
        }

        private void Set(Action change)
        {
            // Ignores events before a module is bound and while ShowStep is loading.
            if (tool == null || loading) return;
            try
            {
                change();
                tool.ShowContour(true);
            }
            catch (Exception ex)
            {
                Log.SaveError(ex);
            }
        }

        private void SetLink(Action change)
        {
            // Unlike Set, there is no loading check or catch, so an exception from GetImage goes
            // to the Leave event's caller.
            if (tool == null) return;
            change();
            tool.GetImage();
        }

        private void Run()
        {
            // Runtool marks this as a single-step run from the dialog, and it is cleared again
            // after ExeModule returns.
            tool.Runtool = true;
            tool.ExeModule();
            tool.Runtool = false;
        }

        private void Brush(object sender, EventArgs e)
        {
            // CheckedChanged also fires on the button being unchecked; only the newly checked one
            // starts drawing.
            if (tool == null || !((RadioButton)sender).Checked) return;
            tool.drawMode = true;
            tool.Work(sender);
        }
    }
}
