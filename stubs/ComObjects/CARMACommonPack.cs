// Stand-in for the CARMACommonPack library's two viewer windows: a comment shown as text and a
// graphic signature shown in pictureBox1.
using System.Windows.Forms;

namespace CARMACommonPack
{
    public class CommentViewForm : Form
    {
        private readonly TextBox textBox = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Both };

        public CommentViewForm()
        {
            Text = "Комментарий";
            Controls.Add(textBox);
        }

        public void AddTextToForm(string text, bool newLine)
        {
            textBox.AppendText(newLine ? text + "\r\n" : text);
        }
    }

    public class GraphSignForm : Form
    {
        public PictureBox pictureBox1 = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };

        public GraphSignForm()
        {
            Text = "Графическая подпись";
            Controls.Add(pictureBox1);
        }
    }
}
