/*
 * Error sink for the UI: callers catch exceptions and pass them here. Each entry holds the whole
 * exception text, stack trace included, and the file is created if absent.
 */
using System;
using System.IO;

namespace ZenviNo
{
    public static class Log
    {
        /// <summary>
        /// 把时间和异常追加到工作目录的日志文件
        /// </summary>
        public static void SaveError(Exception ex)
        {
            File.AppendAllText("error.log", DateTime.Now + " " + ex + Environment.NewLine);
        }
    }
}
