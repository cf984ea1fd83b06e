// Stand-in for the camera programming tool, SImage.exe: a window titled "Program Camera" that shows the
// arguments it was started with.
using System;
using System.Windows.Forms;

namespace SImage
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Form form = new Form();
            form.Text = "Program Camera";
            Label label = new Label();
            label.Dock = DockStyle.Fill;
            label.Text = "Arguments: " + String.Join(" ", args);
            form.Controls.Add(label);
            Application.Run(form);
        }
    }
}
