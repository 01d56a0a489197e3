/*
 * Main form. The constructor finds tool types by reflection, lists them, and shows the solution's
 * jobs. The selection in the job tree decides which job every other action uses. Double-clicking a
 * tool adds a numbered module to the selected job, and double-clicking a step opens the line
 * dialog for FindLine modules. The toolbar runs the job or saves and opens the solution file.
 * M_instance is set before anything else, because module constructors read the selected job
 * through it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using HalconDotNet;
using ViewWindow;

namespace ZenviNo
{
    /// <summary>
    /// 主界面：流程树、工具列表、流程步骤、图像窗口和输出面板。
    /// </summary>
    public class UI_Tool : Form
    {
        public static UI_Tool M_instance;
        /// <summary>
        /// A relative path, so the file is read and written in the current working directory.
        /// </summary>
        private const string SolutionFile = "solution.dat";
        private readonly Dictionary<string, Type> toolTypes = new Dictionary<string, Type>();

        public TreeView jobView;
        internal ListBox toolList;
        internal ListBox stepList;
        public HWindow_Final hwc_imageWindow;
        private UI_Out ui_Out;

        public UI_Tool()
        {
            M_instance = this;
            InitializeComponent();
            foreach (Type type in typeof(ToolBase).Assembly.GetTypes())
            {
                // Lists only ToolBase subclasses in category "模块列表". Such a type without a
                // DisplayName attribute throws NullReferenceException, and two types with one
                // display name leave only one entry.
                if (type.IsSubclassOf(typeof(ToolBase)) && type.GetCustomAttribute<CategoryAttribute>()?.Category == "模块列表")
                    toolTypes[type.GetCustomAttribute<DisplayNameAttribute>().DisplayName] = type;
            }
            toolList.Items.AddRange(toolTypes.Keys.ToArray());
            ShowJobs();
        }

        private void InitializeComponent()
        {
            hwc_imageWindow = new HWindow_Final { Dock = DockStyle.Fill };
            jobView = new TreeView { Dock = DockStyle.Top, Height = 100, HideSelection = false };
            toolList = new ListBox { Dock = DockStyle.Top, Height = 120 };
            stepList = new ListBox { Dock = DockStyle.Fill };
            ui_Out = new UI_Out { Dock = DockStyle.Bottom };
            Panel left = new Panel { Dock = DockStyle.Left, Width = 200 };
            left.Controls.Add(stepList);
            left.Controls.Add(new Label { Text = "流程步骤", Dock = DockStyle.Top, Height = 20 });
            left.Controls.Add(toolList);
            left.Controls.Add(new Label { Text = "工具列表", Dock = DockStyle.Top, Height = 20 });
            left.Controls.Add(jobView);
            ToolStrip bar = new ToolStrip();
            bar.Items.Add("运行", null, (s, e) => RunJob());
            bar.Items.Add("保存", null, (s, e) => SaveSolution());
            bar.Items.Add("打开", null, (s, e) => OpenSolution());
            jobView.AfterSelect += (s, e) => ShowJob();
            toolList.DoubleClick += (s, e) => AddStep((string)toolList.SelectedItem);
            stepList.DoubleClick += (s, e) => OpenStep(stepList.SelectedIndex);
            Controls.Add(hwc_imageWindow);
            Controls.Add(left);
            Controls.Add(ui_Out);
            Controls.Add(bar);
            Text = "视觉检测";
            ClientSize = new System.Drawing.Size(1000, 700);
        }

        private Cthread SelectedJob
        {
            // Throws NullReferenceException when no tree node is selected.
            get { return Cthread.FindJobByName(jobView.SelectedNode.Text); }
        }

        private void ShowJobs()
        {
            jobView.Nodes.Clear();
            foreach (Cthread job in Solution.jobs) jobView.Nodes.Add(job.jobName);
            // Needs at least one job; an empty Solution.jobs throws ArgumentOutOfRangeException
            // here.
            jobView.SelectedNode = jobView.Nodes[0];
            ShowJob();
        }

        private void ShowJob()
        {
            Cthread job = SelectedJob;
            stepList.Items.Clear();
            stepList.Items.AddRange(job.tools.Select(tool => tool.ModuleParam.ModuleName).ToArray());
            // If the job has no image output, GetOneImage gives null, and looking up a null key in
            // the dictionary throws ArgumentNullException.
            hwc_imageWindow.HobjectToHimage((HImage)job.GetOutPutParamByName(job.GetOneImage(), DataType.图像));
        }

        /// <summary>
        /// 在所选流程中添加模块，名称为工具名加序号
        /// </summary>
        internal ToolBase AddStep(string name)
        {
            if (name == null) return null;
            Cthread job = SelectedJob;
            if (UI_FindLine.Instance == null) new UI_FindLine();
            // The module constructor reads its job from the selected tree node, which is the same
            // job chosen above.
            ToolBase tool = (ToolBase)Activator.CreateInstance(toolTypes[name]);
            // Picks the lowest free number. With "直线1" and "直线3" present, 1 is taken, 2 is free,
            // so the new module is "直线2".
            int number = 1;
            while (job.tools.Exists(t => t.ModuleParam.ModuleName == name + number)) number++;
            tool.ModuleParam.ModuleName = name + number;
            // ProjectID is the job's position in Solution.jobs when the module is added.
            tool.ModuleParam.ProjectID = Solution.jobs.IndexOf(job);
            tool.ModuleParam.tooltype = name;
            job.tools.Add(tool);
            ShowJob();
            return tool;
        }

        internal void OpenStep(int index)
        {
            // SelectedIndex is -1 when nothing is selected. Only FindLine steps open a dialog;
            // double-clicking other steps does nothing.
            if (index >= 0 && SelectedJob.tools[index] is FindLine findLine)
            {
                if (UI_FindLine.Instance == null) new UI_FindLine();
                UI_FindLine.Instance.ShowStep(findLine);
            }
        }

        /// <summary>
        /// 运行所选流程，结果画在主界面的图像窗口
        /// </summary>
        internal bool RunJob()
        {
            // Refreshes the step list and puts the job's image back in the window before the
            // modules draw on it.
            ShowJob();
            // Modules check starfrom to draw into the main window. The finally block clears it
            // even when a module throws.
            Solution.starfrom = true;
            try
            {
                return SelectedJob.Run();
            }
            finally
            {
                Solution.starfrom = false;
            }
        }

        internal void SaveSolution()
        {
            try
            {
                // Errors are only written to error.log; nothing is shown to the user.
                Solution.Save(SolutionFile);
            }
            catch (Exception ex)
            {
                Log.SaveError(ex);
            }
        }

        internal void OpenSolution()
        {
            try
            {
                Solution.Open(SolutionFile);
                // Rebuilds the tree from the loaded jobs and selects the first, which also
                // refreshes the steps and image.
                ShowJobs();
            }
            catch (Exception ex)
            {
                Log.SaveError(ex);
            }
        }
    }
}
