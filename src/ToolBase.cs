/*
 * Base for inspection modules. At construction each module binds to the job selected in the main
 * form's tree and stores only that job's name. It then finds the job through Solution every time
 * it publishes or deletes outputs. Outputs go into the job's table under "ModuleName.name", so
 * ModuleParam.ModuleName must be set before publishing.
 */
using System;

namespace ZenviNo
{
    /// <summary>
    /// 模块参数：名称、项目号和工具类型，由主界面添加模块时设置。
    /// </summary>
    [Serializable]
    public class ModuleParam
    {
        public string ModuleName;
        public int ProjectID;
        public string tooltype;
    }

    /// <summary>
    /// 所有检测模块的基类。模块记住创建时所选流程的名称，保存和打开后仍能找到它的流程。
    /// </summary>
    [Serializable]
    public abstract class ToolBase
    {
        public ModuleParam ModuleParam = new ModuleParam();
        public bool RunStatic;
        /// <summary>单步运行（对话框的运行按钮）时为 true</summary>
        public bool Runtool;
        public bool Operatoolrun;
        private string jobName;

        protected ToolBase()
        {
            // Requires UI_Tool.M_instance with a selected node. Constructing a module before the
            // main form exists throws NullReferenceException.
            jobName = UI_Tool.M_instance.jobView.SelectedNode.Text;
        }

        public abstract bool ExeModule();

        public virtual bool Clearmemory()
        {
            return true;
        }

        /// <summary>
        /// 获取模块所在的流程
        /// </summary>
        public Cthread GetJob()
        {
            // If no job with the stored name remains, this gives null, and DeleteOutput and
            // AddOutPutParam then throw NullReferenceException.
            return Cthread.FindJobByName(jobName);
        }

        public UI_Tool GetImageWindowControl()
        {
            return UI_Tool.M_instance;
        }

        /// <summary>
        /// 删除本模块在流程中的全部输出
        /// </summary>
        public void DeleteOutput()
        {
            // The trailing dot keeps module "直线1" from deleting outputs that belong to "直线10".
            GetJob().DeleteOutputs(ModuleParam.ModuleName + ".");
        }

        /// <summary>
        /// 以 "模块名.name" 的链接发布输出
        /// </summary>
        public void AddOutPutParam(string name, string type, object value)
        {
            // An existing link is overwritten, so publishing again on each run replaces the
            // previous value.
            GetJob().outputs[ModuleParam.ModuleName + "." + name] = Tuple.Create(type, value);
        }
    }
}
