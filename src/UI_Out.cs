/*
 * Message panel: a single-column list view that any code can reach through the static M_instance
 * to add a coloured line.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZenviNo
{
    /// <summary>
    /// 输出面板：按颜色逐行显示运行消息。
    /// </summary>
    public class UI_Out : UserControl
    {
        public static UI_Out M_instance;
        internal ListView listView1;

        public UI_Out()
        {
            InitializeComponent();
            M_instance = this;
        }

        private void InitializeComponent()
        {
            listView1 = new ListView { Dock = DockStyle.Fill, View = View.Details, HeaderStyle = ColumnHeaderStyle.None };
            listView1.Columns.Add("消息", 800);
            Controls.Add(listView1);
            Height = 120;
        }

        public void Output(string text, Color color)
        {
            // EnsureVisible scrolls the list so the newest message stays in view.
            listView1.Items.Add(new ListViewItem(text) { ForeColor = color }).EnsureVisible();
        }

        public void OutputMsg(string text, Color color)
        {
            // Forwards to Output unchanged.
            Output(text, color);
        }
    }
}
