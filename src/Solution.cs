/*
 * Keeps every job in one static list and writes or reads that list whole as a BinaryFormatter
 * file. Open swaps in newly deserialized Cthread objects. Fields marked NonSerialized, such as
 * ResultsDic, come back null after Open.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace ZenviNo
{
    /// <summary>
    /// 解决方案：全部流程，以 BinaryFormatter 保存到一个文件并从中打开。
    /// </summary>
    public static class Solution
    {
        /// <summary>主界面运行流程时为 true，模块结果画到主界面的图像窗口</summary>
        public static bool starfrom = false;
        public static List<Cthread> jobs = new List<Cthread>();

        public static void Save(string path)
        {
            // File.Create overwrites an existing file at the path.
            using (FileStream stream = File.Create(path))
                new BinaryFormatter().Serialize(stream, jobs);
        }

        public static void Open(string path)
        {
            // The cast assumes the file holds a List<Cthread>; any other content throws
            // InvalidCastException.
            using (FileStream stream = File.OpenRead(path))
                jobs = (List<Cthread>)new BinaryFormatter().Deserialize(stream);
        }
    }
}
