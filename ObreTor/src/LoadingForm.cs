using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObreTor
{
    /// <summary>
    /// Окно "Пожалуйста, подождите", которое LoadFormHandler показывает в отдельном потоке.
    /// </summary>
    public class LoadingForm : Form
    {
        private Label waitLabel;

        public LoadingForm()
        {
            waitLabel = new Label();
            waitLabel.Dock = DockStyle.Fill;
            waitLabel.TextAlign = ContentAlignment.MiddleCenter;
            waitLabel.Text = "Пожалуйста, подождите...";
            Controls.Add(waitLabel);
            ClientSize = new Size(260, 70);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "ObreTor";
        }
    }
}
