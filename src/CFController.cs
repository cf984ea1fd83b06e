/*
 * Runs the user's actions on a removable memory card: formatting or erasing it, opening the
 * separate camera-programming program, and starting the import wizard over the card's image
 * folder. Path, ImagePath and ConfigAppPath must be set before these methods are called, since
 * each method reads its path straight from those fields. Format and erase both ask a Yes/No
 * question, then check through GetDriveType that the drive root is removable media before handing
 * the drive to GlobalFunctions.FormatDrive. The camera program is started only when no window with
 * its title is found, otherwise the existing window is brought to the front.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using SilentImageDialogs;
using System.IO;
using System.Globalization;
using SilentImageUtilities;

namespace SilentImage
{
    public class CFController
    {
        #region Data Members

            /// <summary>
            /// Zero handle used as the insert-after window, which puts the target window at the top
            /// of the Z order.
            /// </summary>
            private static IntPtr HWND_TOP = new IntPtr(0);
            private ProgressDialog progressDlg;

            /// <summary>
            /// Value GetDriveType returns for removable media; any other drive type is refused by
            /// format and erase.
            /// </summary>
            private const int DRIVE_REMOVABLE = 2;

            /// <summary>
            /// Combined into one flag set when raising the camera window: NOMOVE and NOSIZE make
            /// the zero position and size arguments be ignored, so only the Z order and visibility
            /// change.
            /// </summary>
            private const int SWP_SHOWWINDOW = 0x40;
            private const int SWP_NOSIZE     = 0x0001;
            private const int SWP_NOMOVE     = 0x0002;

            [DllImport("user32.dll")]
            public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, int uFlags);

            /// <summary>
            /// Takes a drive root such as "E:\", which is why callers pass the first three
            /// characters of the card path.
            /// </summary>
            [DllImport("kernel32")]
            public static extern int GetDriveType(string drivename);

            /// <summary>
            /// Expected to begin with a drive root: for "E:\DCIM" the dialogs show "E:" (first two
            /// characters) and GetDriveType gets "E:\" (first three); a path shorter than three
            /// characters makes Substring throw.
            /// </summary>
            private string cfPath;
            /// <summary>
            /// Folder ImportFromCFCard checks for subfolders and hands to the wizard.
            /// </summary>
            private string cfImagePath;
            /// <summary>
            /// Shown in the message when the camera program is not found, and passed on to the
            /// import wizard.
            /// </summary>
            private string configPath;
        #endregion

        #region properties
        public string Path { get => cfPath; set => cfPath = value; }
        public string ImagePath { get => cfImagePath; set => cfImagePath = value; }
        public string ConfigAppPath { get => configPath; set => configPath = value; }
        #endregion

        #region methods
        /// <summary>
        /// Formats the CF card after asking for confirmation
        /// </summary>
        public void FormatCFCard()
        {
            // Default used by the menu: a full, not quick, FAT32 format.
            FormatCFCard(FileSystem.FAT32, FormatMethod.Full);
        }

        public void FormatCFCard(FileSystem fs, FormatMethod fm)
        {
            // Button2 is the default so pressing Enter answers No; nothing is touched unless the
            // user clicks Yes.
            if ( DialogResult.Yes == 
                MessageBox.Show(  string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}{1}{2}{3}", 
                                "WARNING: Formatting your memory card will remove ALL data from the card.\n\n" +
                                "Drive: ", cfPath.Substring(0,2), 
                                "\nVolume Label: ", GlobalFunctions.GetVolumeLabel(cfPath)) + 
                                "\n\nNOTE: This may take several minutes." +
                                "\n\nDo you want to continue?", 
                    MapViewConstants.APPNAME, 
                    MessageBoxButtons.YesNo, 
                    MessageBoxIcon.Exclamation, 
                    MessageBoxDefaultButton.Button2) )
            {
                // Checked only after confirmation; a fixed or network drive gets a warning instead
                // of being formatted.
                if (DRIVE_REMOVABLE == GetDriveType( cfPath.Substring(0,3)) )
                {
                GlobalFunctions.FormatDrive(cfPath, fs, fm);
                }
                else
                {
                    MessageBox.Show(string.Format(CultureInfo.CurrentCulture, "{0} is not removable media", cfPath), 
                                    MapViewConstants.APPNAME,
                                    MessageBoxButtons.OK, 
                                    MessageBoxIcon.Exclamation);
                }
            }
        }

        /// <summary>
        /// Same confirmation and removable check as formatting, but wipes the card with a quick
        /// FAT32 format.
        /// </summary>
        public void EraseCFCard()
        {
            if ( DialogResult.Yes == 
                MessageBox.Show(  string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}{1}{2}{3}{4}", 
                                "WARNING: Erasing your memory card will remove ALL data from the card.\n\n" +
                                "Drive: ", cfPath.Substring(0,2), 
                                "\nVolume Label: ", GlobalFunctions.GetVolumeLabel(cfPath), 
                                "\n\nDo you want to continue?"),
                    MapViewConstants.APPNAME, 
                    MessageBoxButtons.YesNo, 
                    MessageBoxIcon.Exclamation, 
                    MessageBoxDefaultButton.Button2) )
            {
                if (DRIVE_REMOVABLE == GetDriveType( cfPath.Substring(0,3)) )
                {
                    GlobalFunctions.FormatDrive(cfPath, FileSystem.FAT32, FormatMethod.Quick);
                }
                else
                {
                    MessageBox.Show(string.Format(CultureInfo.CurrentCulture, "{0} is not removable media", cfPath), 
                                    MapViewConstants.APPNAME,
                                    MessageBoxButtons.OK, 
                                    MessageBoxIcon.Exclamation);
                }
            }
        }
        
        /// <summary>
        /// Either starts SImage.exe from the executable's own folder or, when a window titled
        /// "Program Camera" already exists, brings that window forward so a second copy is not
        /// started.
        /// </summary>
        public void LaunchConfigApp(bool readOnly)
        {
            IntPtr hwndCC;
            hwndCC = GlobalFunctions.GetWindowHandle("Program Camera");
            // A zero handle means no matching window was found.
            if (0 == hwndCC.ToInt32())
            {
                string sImagePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Application.ExecutablePath), "SImage.exe");
                FileInfo f = new FileInfo(sImagePath);
                if (f.Exists) 
                {
                    ProcessStartInfo si = new ProcessStartInfo(sImagePath);
                    si.Arguments = @"/pro";
                    if (readOnly)
                    {                    
                        // The leading space separates the switch, giving "/pro /rdonly " as the
                        // argument string.
                        si.Arguments += " /rdonly "; 
                    }
                    si.UseShellExecute = true;
                    Process.Start(si);
                }
                else
                {
                    MessageBox.Show(string.Format(System.Globalization.CultureInfo.CurrentCulture, "No " + 
                            "Program Camera Application Found in\n{0}\n\n Please re-install {1} " +
                            "to repair the missing files.", configPath, MapViewConstants.APPNAME),
                        MapViewConstants.APPNAME, 
                        MessageBoxButtons.OK, 
                        MessageBoxIcon.Exclamation);
                }
            }//End IF
            else
            {
                // Raises the running program's window without moving or resizing it.
                SetWindowPos(hwndCC, HWND_TOP, 0,0,0,0, (SWP_SHOWWINDOW | SWP_NOMOVE | SWP_NOSIZE) );
            }

        }
        private FolderBrowserDialog importDialog1 = new FolderBrowserDialog();

        public CFController()
        {}

        /// <summary>
        /// Imports data from CF Card based on defined card type
        /// </summary>
        /// <returns>Destination Directory for imported images</returns>
        public string ImportFromCFCard(string dsgImgPath, string currentSite, string selectedLocation)
        {
            // Stays empty when there is no card folder, no subfolders on the card, or the wizard
            // sets no destination, so callers can test for an empty result.
            string destDir = string.Empty;
        
            //  Open Import Images Wizard here.....
            if(Directory.Exists(cfImagePath))
            {
                //	if directory is empty, we skip 
                if(Directory.GetDirectories(cfImagePath).Length > 0)
                {
                    // ShowDialog is modal, so this method blocks until the wizard closes; the
                    // destination is read before the wizard is disposed.
                    importWizard iw = 
                        new importWizard("Load New Images Wizard", 
                        "Load New Images Wizard", 
                         cfImagePath, true,
                         dsgImgPath, currentSite, selectedLocation, configPath);
                    iw.ShowDialog();
                    destDir = iw.destDir;
                    iw.Dispose();
                }
                else
                {
                    // The folder exists but has no subfolders; loose files at its top level are
                    // not enough to start the wizard.
                    MessageBox.Show("Card Contains No Images or Videos",
                                    MapViewConstants.APPNAME,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Exclamation);
                }
            }
            else 
            {
                MessageBox.Show("No Card Found",
                                MapViewConstants.APPNAME,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Exclamation);
            }

            // Empty string unless the wizard ran and set a destination.
            return destDir;
        }
        #endregion 
    }
}
