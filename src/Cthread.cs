/*
 * Holds one job: its name, its modules in run order, and a table of published outputs keyed by
 * link "module.output". The constructor seeds that table with the source image under the job's own
 * name. Modules add and remove their entries through ToolBase, and jobs are looked up by name in
 * Solution.jobs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenviNo
{
    /// <summary>
    /// 流程：按顺序保存的模块和它们发布的输出（链接 -> 类型和值）。
    /// </summary>
    [Serializable]
    public class Cthread
    {
        public string jobName;
        public List<ToolBase> tools = new List<ToolBase>();
        /// <summary>
        /// Item1 is a DataType name stored as a string and Item2 the value. Lookups match on the
        /// link key and compare Item1 with DataType.ToString().
        /// </summary>
        public Dictionary<string, Tuple<string, object>> outputs = new Dictionary<string, Tuple<string, object>>();
        [NonSerialized]
        public Dictionary<string, List<CommonResult>> ResultsDic;

        public Cthread(string name, object image)
        {
            jobName = name;
            // For a job named "流程1" the image link is "流程1.图像", the same "name.output" form that
            // modules use.
            outputs[name + "." + DataType.图像] = Tuple.Create(DataType.图像.ToString(), image);
        }

        public static Cthread FindJobByName(string name)
        {
            // Gives the first job with that name, or null when no job has it.
            return Solution.jobs.Find(job => job.jobName == name);
        }

        /// <summary>
        /// 返回流程中第一个图像输出的链接
        /// </summary>
        public string GetOneImage()
        {
            // When no output is an image, FirstOrDefault yields a default pair whose Key is null.
            return outputs.FirstOrDefault(o => o.Value.Item1 == DataType.图像.ToString()).Key;
        }

        public object GetOutPutParamByName(string link, DataType type)
        {
            // Gives null in two cases: the link is missing, or it holds a value of another type.
            return outputs.TryGetValue(link, out var output) && output.Item1 == type.ToString() ? output.Item2 : null;
        }

        internal void DeleteOutputs(string prefix)
        {
            // ToList copies the matching keys first, because removing entries while enumerating
            // the dictionary's keys would throw.
            foreach (string link in outputs.Keys.Where(k => k.StartsWith(prefix)).ToList())
                outputs.Remove(link);
        }

        /// <summary>
        /// 按顺序运行全部模块
        /// </summary>
        public bool Run()
        {
            bool ok = true;
            // &= does not short-circuit, so every module runs even after one fails. The job
            // reports false if any module did.
            foreach (ToolBase tool in tools)
                ok &= tool.ExeModule();
            return ok;
        }
    }
}
