/*
 * Entry point. It sets the language when a second argument is given, loads the first argument as
 * an HImage, builds a solution with one job holding that image, and runs the main form.
 */
using System;
using System.Windows.Forms;
using HalconDotNet;

namespace ZenviNo
{
    static class Program
    {
        /// <summary>
        /// 启动：args[0] 图像文件，args[1] 可选的语言（English, Chinese, Japanese, Taiwanese）
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Enum.Parse is case-sensitive here, and an unknown name throws ArgumentException
            // before any window opens.
            if (args.Length > 1) Machine.language = (Language)Enum.Parse(typeof(Language), args[1]);
            // args[0] is required; with no arguments, indexing it throws IndexOutOfRangeException.
            Application.Run(Start(new HImage(args[0])));
        }

        /// <summary>
        /// 建立含图像的流程1，创建主界面
        /// </summary>
        internal static UI_Tool Start(HImage image)
        {
            // Replaces any existing jobs. The job must exist before UI_Tool is built, because the
            // form's constructor selects and shows the first job.
            Solution.jobs = new System.Collections.Generic.List<Cthread> { new Cthread("流程1", image) };
            return new UI_Tool();
        }
    }
}
