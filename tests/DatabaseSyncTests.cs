/*
 * Tests the sync commands, which walk the image storage folder (site folders holding location
 * folders holding images) and store sites, locations, images and keyword values in the database.
 * Each test builds folders with copies of the test images, runs a command through run or calls
 * DatabaseSync directly, and then compares query rows, whose values are joined by '|'. The tests
 * cover a full sync and a repeat of it, syncing only new sites, rewriting one site, importing the
 * old settings file and the favorites site. They also cover changing storage folders, the
 * background sync flag and parsing of a site's ini file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SilentImageDialogs;
using SilentImageUtilities;
using Xunit;

namespace SilentImage.Tests
{
    public class DatabaseSyncTests : JobTest
    {
        /// <summary>
        /// Each stored keyword as "image keyword value", "-" where no value was chosen.
        /// </summary>
        private const string keywordsQuery =
            "SELECT i.image_name || ' ' || k.keyword_name || ' ' || IFNULL(v.chosen_value, '-') FROM Image_Keyword k " +
            "JOIN Image i ON i.image_id = k.image_id LEFT JOIN Image_Keyword_Chosen_Value v ON v.image_keyword_id = k.image_keyword_id ORDER BY 1";
        /// <summary>
        /// One "site|location|image" row per stored image.
        /// </summary>
        private const string locationImagesQuery =
            "SELECT s.site_name, l.location_name, i.image_name FROM Site s JOIN Location l ON l.site_id = s.site_id " +
            "JOIN Image i ON i.location_id = l.location_id ORDER BY 1, 2, 3";

        [Fact]
        public void SyncStoresSitesLocationsImagesAndKeywordsOnce()
        {
            string gate = folder("images/North/Gate", "deer.jpg", "bear.jpg");
            File.WriteAllText(Path.Combine(gate, "clip.AVI"), "video");
            File.WriteAllText(Path.Combine(gate, "notes.txt"), "not an image");
            // Locations with no images are still stored, as the first assert shows.
            folder("images/North/Pond");
            folder("images/South/Ridge");
            folder("images/South/Creek");
            bool progressShown = false;
            // The flag is ORed in at each visibility change, so it records that the dialog was
            // shown at any point during the sync.
            EventHandler shown = (sender, e) => progressShown |= ProgressDialog.Instance().Visible;
            ProgressDialog.Instance().VisibleChanged += shown;

            run(noDialogs, "sync");
            // Detached so the handler does not outlive this test.
            ProgressDialog.Instance().VisibleChanged -= shown;

            Assert.Equal(new[] { "North|Gate", "North|Pond", "South|Creek", "South|Ridge" },
                         query("SELECT s.site_name, l.location_name FROM Site s JOIN Location l ON l.site_id = s.site_id ORDER BY 1, 2"));
            // The JPEGs get an image_date that differs from their file_date. The video keeps its
            // file_date as its image_date, and notes.txt is not stored at all.
            Assert.Equal(new[] { "bear.jpg 2026-05-02 21:15:00", "deer.jpg 2026-05-01 06:30:00" },
                         query("SELECT image_name || ' ' || image_date FROM Image WHERE image_date <> file_date ORDER BY 1"));
            Assert.Equal(new[] { "clip.AVI" }, query("SELECT image_name FROM Image WHERE image_date = file_date"));
            // bear.jpg's Campsite is not defined, and Fog is not a value of Weather.
            Assert.Equal(new[] { "bear.jpg Animal Bear", "bear.jpg Weather -", "deer.jpg Animal Deer", "deer.jpg Weather Snow" }, query(keywordsQuery));
            Assert.True(progressShown);
            Assert.False(ProgressDialog.Instance().Visible);

            string[] tables = { "Site", "Location", "Image", "Image_Keyword", "Image_Keyword_Chosen_Value" };
            // Every row of the five tables, ids included, must be the same after a second sync, so
            // nothing is duplicated or rewritten.
            List<string> stored = tables.SelectMany(table => query("SELECT * FROM " + table)).ToList();
            run(noDialogs, "sync");
            Assert.Equal(stored, tables.SelectMany(table => query("SELECT * FROM " + table)));
        }

        [Fact]
        public void SyncNewSitesSyncsOnlyTheSitesAddedSince()
        {
            string gate = folder("images/North/Gate", "deer.jpg");
            run(noDialogs, "sync");
            // A new image in a site that was already synced, which sync-new must leave out.
            File.Copy(Path.Combine(gate, "deer.jpg"), Path.Combine(gate, "later.jpg"));
            folder("images/West/Field", "bear.jpg");

            run(noDialogs, "sync-new");

            Assert.Equal(new[] { "North|Gate|deer.jpg", "West|Field|bear.jpg" }, query(locationImagesQuery));
        }

        [Fact]
        public void SyncSiteRewritesChangedImagesAndResyncRewritesAll()
        {
            string bear = Path.Combine(folder("images/North/Gate", "deer.jpg", "bear.jpg"), "bear.jpg");
            run(noDialogs, "sync");
            Func<string, List<string>> keywordIds = image => query(
                "SELECT k.image_keyword_id FROM Image_Keyword k JOIN Image i ON i.image_id = k.image_id WHERE i.image_name = '" + image + "' ORDER BY 1");
            List<string> imageIds = query("SELECT image_id FROM Image ORDER BY image_name");
            List<string> deerKeywords = keywordIds("deer.jpg");
            List<string> bearKeywords = keywordIds("bear.jpg");
            DateTime changed = new DateTime(2026, 6, 1, 12, 0, 0);
            // Only bear.jpg's write time changes, which marks it as changed for sync-site.
            File.SetLastWriteTime(bear, changed);

            run(noDialogs, "sync-site", "North");

            // sync-site keeps every image_id and stores the new file_date. deer.jpg keeps its
            // keyword ids, while bear.jpg's two keywords get new ids.
            Assert.Equal(imageIds, query("SELECT image_id FROM Image ORDER BY image_name"));
            Assert.Equal(new[] { changed.ToString() }, query("SELECT file_date FROM Image WHERE image_name = 'bear.jpg'"));
            Assert.Equal(deerKeywords, keywordIds("deer.jpg"));
            Assert.Equal(2, keywordIds("bear.jpg").Except(bearKeywords).Count());

            // resync-site rewrites the keywords of every image in the site, even the unchanged
            // deer.jpg, while still keeping the image ids.
            run(noDialogs, "resync-site", "North");

            Assert.Equal(imageIds, query("SELECT image_id FROM Image ORDER BY image_name"));
            Assert.Equal(2, keywordIds("deer.jpg").Except(deerKeywords).Count());
        }

        [Fact]
        public void FirstSyncImportsTheOldUserSettingsFile()
        {
            string prefsFile = Path.Combine(Application.UserAppDataPath, "userprefs.cfg");
            // Of these lines only ShowSyncProgress and LastSite are imported. The key before any
            // group, the line without '=' and the empty value are not stored.
            File.WriteAllText(prefsFile, "Early=before any group\n[Display]\nShowSyncProgress=false\nnot a setting\nEmpty=\n[Map]\nLastSite=North\n");
            run(noDialogs, "sync");
            // A changed file is not read again: LastSite stays North, so the import happens only
            // on the first sync.
            File.WriteAllText(prefsFile, "[Map]\nLastSite=South\n");

            run(noDialogs, "sync");

            Assert.Equal(new[] { "ImageStorageFolder|" + storage, "LastSite|North", "ShowSyncProgress|false" },
                         query("SELECT pref_name, pref_value FROM User_Pref ORDER BY pref_name"));
        }

        [Fact]
        public void FavoritesSiteKeepsItsFilesInItsLocationAndGoesWithItsStorageFolder()
        {
            string favorites = folder("images/My Favorite CALBEMEX Images", "deer.jpg");
            run(noDialogs, "sync");
            // The sync puts the favorites site's images into a location folder of the same name
            // inside it, and marks the site as favorite.
            Assert.True(File.Exists(Path.Combine(favorites, "My Favorite CALBEMEX Images", "deer.jpg")));
            Assert.Equal(new[] { "My Favorite CALBEMEX Images|My Favorite CALBEMEX Images|deer.jpg" }, query(locationImagesQuery));
            Assert.Equal(new[] { "True" }, query("SELECT favorite_ind FROM Site"));

            folder("second/East/Lake", "bear.jpg");
            // After the storage folder changes, a sync replaces the stored sites, images and
            // keywords with those of the new folder.
            UserPrefs.GetInstance().Set("ImageStorageFolder", Path.Combine(root, "second"));
            run(noDialogs, "sync");

            Assert.Equal(new[] { "East|Lake|bear.jpg" }, query(locationImagesQuery));
            Assert.Equal(new[] { "bear.jpg Animal Bear", "bear.jpg Weather -" }, query(keywordsQuery));
        }

        [Fact]
        public void BackgroundSyncIsInProgressUntilTheLastLocationIsStored()
        {
            string gate = folder("images/North/Gate");
            // 40 copies here plus one image in each of three other locations make the 43 rows
            // expected below.
            for (int i = 0; i < 40; i++)
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "deer.jpg"), Path.Combine(gate, i + ".jpg"));
            }
            folder("images/North/Pond", "bear.jpg");
            folder("images/South/Ridge", "deer.jpg");
            folder("images/South/Creek", "bear.jpg");

            // With false, the call returns while the sync is still running, as the next assert
            // shows. The test then polls for up to 6000 × 10 ms, about a minute, and the count
            // shows the flag cleared only after the last location was stored.
            new DatabaseSync().SyncAll(false);

            Assert.True(DatabaseSync.IsSyncInProgress);
            for (int wait = 0; DatabaseSync.IsSyncInProgress && wait < 6000; wait++)
            {
                Thread.Sleep(10);
            }
            Assert.Equal(new[] { "43" }, query("SELECT COUNT(*) FROM Image"));
        }

        [Fact]
        public void MalformedSiteIniLineIsSkippedAndLongFolderNamesAreKept()
        {
            folder("images/West/Gate");
            // The malformed line is skipped. Pond has no folder yet is still stored with its
            // coordinates, and Gate gets 10,20.
            File.WriteAllText(Path.Combine(root, "images/West/West.ini"), "no map\n3\nGate-gate_hi.jpg-1-(10,20)\nmalformed\nPond-pond_hi.jpg-2-(30,40)\n");
            folder("images/East/Lake");
            // Lake is stored with empty coordinates, shown as "||" in the rows below.
            File.WriteAllText(Path.Combine(root, "images/East/East.ini"), "no map\nnone\n");
            // More than fifty characters; the whole name must be stored.
            string longName = "A site folder whose name is longer than fifty characters";
            folder("images/" + longName + "/Ridge", "bear.jpg");

            run(noDialogs, "sync");

            Assert.Equal(new[] { longName + "|Ridge||", "East|Lake||", "West|Gate|10|20", "West|Pond|30|40" },
                         query("SELECT s.site_name, l.location_name, l.local_x, l.local_y FROM Site s JOIN Location l ON l.site_id = s.site_id ORDER BY 1, 2"));
            Assert.Equal(new[] { longName + "|Ridge|bear.jpg" }, query(locationImagesQuery));
        }
    }
}
