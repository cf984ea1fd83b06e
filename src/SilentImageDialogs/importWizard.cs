using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SilentImageUtilities;

namespace SilentImageDialogs
{
    /// <summary>
    /// Asks for the site and location that new images belong to, and copies the images and videos of a
    /// folder, such as the memory card's, into that location of the image storage folder.
    /// </summary>
    public class importWizard : Form
    {
        #region Data Members
            /// <summary>
            /// The folder the images were copied to; empty until Load copies them.
            /// </summary>
            public string destDir = String.Empty;

            private readonly string sourceFolder;
            private readonly bool fromCard;
            private readonly string imageStorageFolder;
            private readonly TextBox siteBox = new TextBox();
            private readonly TextBox locationBox = new TextBox();
        #endregion

        /// <param name="fromCard">The card's images lie in subfolders of sourceFolder, which are copied too.</param>
        /// <param name="imageStorageFolder">Ends with a separator.</param>
        public importWizard(string title, string caption, string sourceFolder, bool fromCard, string imageStorageFolder,
                            string currentSite, string selectedLocation, string configPath)
        {
            this.sourceFolder = sourceFolder;
            this.fromCard = fromCard;
            this.imageStorageFolder = imageStorageFolder;

            this.Text = title;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ClientSize = new Size(320, 140);

            Label captionLabel = new Label();
            captionLabel.Text = caption;
            captionLabel.SetBounds(12, 10, 296, 20);
            Label siteLabel = new Label();
            siteLabel.Text = "Site:";
            siteLabel.SetBounds(12, 40, 70, 20);
            this.siteBox.Text = currentSite;
            this.siteBox.SetBounds(90, 38, 218, 20);
            Label locationLabel = new Label();
            locationLabel.Text = "Location:";
            locationLabel.SetBounds(12, 70, 70, 20);
            this.locationBox.Text = selectedLocation;
            this.locationBox.SetBounds(90, 68, 218, 20);

            Button loadButton = new Button();
            loadButton.Text = "Load";
            loadButton.SetBounds(152, 104, 75, 24);
            loadButton.Click += new EventHandler(this.loadButton_Click);
            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.SetBounds(233, 104, 75, 24);
            this.AcceptButton = loadButton;
            this.CancelButton = cancelButton;

            this.Controls.AddRange(new Control[] { captionLabel, siteLabel, this.siteBox, locationLabel, this.locationBox, loadButton, cancelButton });
        }

        /// <summary>
        /// Copies the files into the site's location folder, keeping a file that is already there.
        /// </summary>
        private void loadButton_Click(object sender, EventArgs e)
        {
            string site = this.siteBox.Text.Trim();
            string location = this.locationBox.Text.Trim();
            if (site.Length == 0 || location.Length == 0)
            {
                MessageBox.Show("Please enter the site and the location of the new images.",
                                MapViewConstants.APPNAME,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Exclamation);
                return;
            }

            string folder = Path.Combine(this.imageStorageFolder + site, location);
            Directory.CreateDirectory(folder);
            foreach (string file in GlobalFunctions.GetImageAndVideoFiles(this.sourceFolder, this.fromCard))
            {
                string destFile = Path.Combine(folder, Path.GetFileName(file));
                if (!File.Exists(destFile))
                {
                    File.Copy(file, destFile);
                }
            }
            this.destDir = folder;
            this.DialogResult = DialogResult.OK;
        }
    }
}
