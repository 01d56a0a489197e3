/*
 * Three WinForms control subclasses: a text box that records which data type its link should name,
 * and two boxes whose Value reads and writes as double or as string, so dialogs can assign module
 * fields directly.
 */
using System.Windows.Forms;

namespace ZenviNo
{
    /// <summary>链接输入框：输入 "模块名.输出名" 形式的链接</summary>
    public class LinkControl : TextBox
    {
        public DataType DataType { get; set; }
    }

    /// <summary>以 double 读写数值的数字框</summary>
    public class DoubleUpDown : NumericUpDown
    {
        public new double Value
        {
            get { return (double)base.Value; }
            // NumericUpDown throws ArgumentOutOfRangeException when the converted value lies
            // outside Minimum and Maximum.
            set { base.Value = (decimal)value; }
        }
    }

    /// <summary>以字符串读写内容的结果框</summary>
    public class ResultBox : TextBox
    {
        public string Value
        {
            get { return Text; }
            set { Text = value; }
        }
    }
}
