/*
 * Makes sure the database exists, then runs one command chosen by the first argument and the
 * argument count. Any other shape of arguments, or a site name that matches no site, prints the
 * usage line. Sync commands go to DatabaseSync and card commands go to CFController, while
 * getSiteId turns a site name into an id.
 */
using System;
using System.IO;
using System.Windows.Forms;
using CalbemexData;
using SilentImageUtilities;

namespace SilentImage
{
    /// <summary>
    /// The start: runs one typed command through DatabaseSync or CFController.
    /// </summary>
    public static class Program
    {
        private const string usage = "usage: SilentImage.exe sync | sync-new | sync-site NAME | resync-site NAME | format CARD | erase CARD | import CARD [SITE [LOCATION]] | program [readonly]";

        [STAThread]
        public static void Main(string[] args)
        {
            // This has to come first, because getSiteId and the prefs behind
            // GetCurrentImageStorageFolder both query the database.
            CalbemexMapViewDataSet.CreateDatabase();

            string command = args.Length > 0 ? args[0] : String.Empty;
            CFController cf = new CFController();
            // Set for every command, from the folder of the running exe.
            cf.ConfigAppPath = Path.GetDirectoryName(Application.ExecutablePath);
            if (command == "sync" && args.Length == 1)
            {
                new DatabaseSync().SyncAll(true);
            }
            else if (command == "sync-new" && args.Length == 1)
            {
                new DatabaseSync().SyncNewSites();
            }
            else if ((command == "sync-site" || command == "resync-site") && args.Length == 2)
            {
                // "sync-site Lake" with no site named Lake in the current storage folder prints
                // the usage line and syncs nothing.
                string siteId = getSiteId(args[1]);
                if (siteId == null)
                {
                    Console.WriteLine(usage);
                }
                else if (command == "sync-site")
                {
                    new DatabaseSync().SyncSite(siteId, true);
                }
                else
                {
                    new DatabaseSync().ReSyncSite(siteId);
                }
            }
            else if ((command == "format" || command == "erase") && args.Length == 2)
            {
                cf.Path = args[1];
                if (command == "format")
                {
                    cf.FormatCFCard();
                }
                else
                {
                    cf.EraseCFCard();
                }
            }
            else if (command == "import" && args.Length >= 2 && args.Length <= 4)
            {
                cf.Path = args[1];
                // The card's images are looked for under its DCIM folder.
                cf.ImagePath = Path.Combine(args[1], "DCIM");
                // An omitted site or location goes in as an empty string: "import E: North" passes
                // the site North and an empty location.
                Console.WriteLine(cf.ImportFromCFCard(GlobalFunctions.GetCurrentImageStorageFolder(),
                                                      args.Length > 2 ? args[2] : String.Empty,
                                                      args.Length > 3 ? args[3] : String.Empty));
            }
            else if (command == "program" && (args.Length == 1 || (args.Length == 2 && args[1] == "readonly")))
            {
                // True only when the second argument is readonly.
                cf.LaunchConfigApp(args.Length == 2);
            }
            else
            {
                Console.WriteLine(usage);
            }
        }

        /// <summary>
        /// The id of the site of this name in the current image storage folder, or null.
        /// </summary>
        private static string getSiteId(string siteName)
        {
            CalbemexMapViewDataSet ds = new CalbemexMapViewDataSet();
            ds.GetAllSitesInPath(GlobalFunctions.GetCurrentImageStorageFolder());
            // Names are compared case-sensitively, and when two sites share a name the first row
            // loaded wins.
            foreach (CalbemexMapViewDataSet.SiteRow siteRow in ds.Site)
            {
                if (siteRow.site_name == siteName)
                {
                    return siteRow.site_id;
                }
            }
            return null;
        }
    }
}
