using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CalbemexData;
using SilentImageUtilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SilentImage.Tests
{
    /// <summary>
    /// Each test runs the program's commands in a folder of its own, which holds its database, image
    /// storage folder, user settings folder and memory card, and answers the dialogs that they open.
    /// </summary>
    public abstract class JobTest : IDisposable
    {
        protected static readonly string[] noDialogs = new string[0];
        protected readonly string root = Path.Combine(Path.GetTempPath(), "silentimage-" + Guid.NewGuid().ToString("N"));
        protected readonly string storage;
        /// <summary>
        /// The text of each dialog answered, in order.
        /// </summary>
        protected readonly List<string> dialogs = new List<string>();

        protected JobTest()
        {
            storage = Path.Combine(root, "images") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(storage);
            Environment.CurrentDirectory = root;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
            AppDomain.CurrentDomain.SetData("DataDirectory", root);
            // The prefs are one per process; this test's database starts with none.
            typeof(UserPrefs).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            CalbemexMapViewDataSet.CreateDatabase();
            UserPrefs.GetInstance().Set("ImageStorageFolder", storage);
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = Path.GetTempPath();
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Runs the start with args, clicking the button of each text in turn on the dialog on top, and
        /// returns what it printed. A dialog still open after two seconds unanswered is closed.
        /// </summary>
        protected string run(string[] buttons, params string[] args)
        {
            int next = 0;
            int idle = 0;
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += (sender, e) =>
            {
                Form top = Application.OpenForms.Cast<Form>().ToArray().LastOrDefault(form => form.Visible);
                Button button = top == null || next == buttons.Length ? null : findButton(top, buttons[next]);
                if (button != null)
                {
                    object message = top.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(top);
                    dialogs.Add((string)message ?? top.Text);
                    next++;
                    idle = 0;
                    // Clicked after this tick returns, so that a dialog the click opens gets ticks too.
                    top.BeginInvoke(new Action(button.PerformClick));
                }
                else if (top != null && ++idle > 20)
                {
                    top.Close();
                }
            };
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            timer.Start();
            try
            {
                Program.Main(args);
            }
            finally
            {
                timer.Dispose();
                Console.SetOut(console);
            }
            return output.ToString();
        }

        private static Button findButton(Control parent, string text)
        {
            foreach (Control control in parent.Controls)
            {
                if (control is Button && control.Text == text)
                {
                    return (Button)control;
                }
            }
            return null;
        }

        /// <summary>
        /// The rows of a query on the database, each its values joined by '|'.
        /// </summary>
        protected List<string> query(string sql)
        {
            DataTable table = new DataTable();
            using (SqlCeConnection conn = new SqlCeConnection("Data Source=|DataDirectory|/CalbemexMapView.sdf"))
            using (SqlCeDataAdapter da = new SqlCeDataAdapter(sql, conn))
            {
                da.Fill(table);
            }
            List<string> rows = new List<string>();
            foreach (DataRow row in table.Rows)
            {
                rows.Add(String.Join("|", row.ItemArray));
            }
            return rows;
        }

        /// <summary>
        /// Creates the folder under root and copies the test images of these names into it.
        /// </summary>
        protected string folder(string path, params string[] images)
        {
            string dir = Path.Combine(root, path);
            Directory.CreateDirectory(dir);
            foreach (string image in images)
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", image), Path.Combine(dir, image));
            }
            return dir;
        }
    }
}
