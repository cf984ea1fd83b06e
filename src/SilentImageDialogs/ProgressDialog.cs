using System.Drawing;
using System.Windows.Forms;

namespace SilentImageDialogs
{
    /// <summary>
    /// The program's one progress window: a task label over a progress bar. Each call handles the
    /// pending window messages, so it stays painted while work runs without a message loop.
    /// </summary>
    public class ProgressDialog : Form
    {
        #region Data Members
            private static ProgressDialog instance;
            private readonly Label taskLabel = new Label();
            private readonly ProgressBar progressBar = new ProgressBar();
        #endregion

        private ProgressDialog()
        {
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ShowInTaskbar = false;
            this.ClientSize = new Size(360, 70);
            this.taskLabel.SetBounds(12, 10, 336, 20);
            this.progressBar.SetBounds(12, 36, 336, 22);
            this.progressBar.Step = 1;
            this.Controls.Add(this.taskLabel);
            this.Controls.Add(this.progressBar);
        }

        #region methods
        public static ProgressDialog Instance()
        {
            if (instance == null)
            {
                instance = new ProgressDialog();
            }
            return instance;
        }

        public void ShowTaskLabel(string text)
        {
            this.taskLabel.Text = text;
            Application.DoEvents();
        }

        /// <summary>
        /// Shows the window, titled, with an empty bar of this many steps.
        /// </summary>
        public void Start(string title, int steps)
        {
            this.Text = title;
            this.progressBar.Maximum = steps;
            this.progressBar.Value = 0;
            this.Show();
            Application.DoEvents();
        }

        public void Step()
        {
            this.progressBar.PerformStep();
            Application.DoEvents();
        }

        public void Stop()
        {
            this.Hide();
        }
        #endregion
    }
}
