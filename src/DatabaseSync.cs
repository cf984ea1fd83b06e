/*
 * Brings the local image database in line with the folders on disk. A full sync first scans the
 * storage folder, turning each site folder into a Site row and its .ini entries and subfolders
 * into Location rows, imports legacy user preferences when the database has none for this user,
 * reads the keyword definitions, and then walks every location folder of every site, recording
 * each image or video file. Each location job gets its own schema-only dataset copy and its own
 * connection, and runs either on the calling thread or on a thread pool thread. A shared static
 * counter is raised before work starts and lowered as it ends, so IsSyncInProgress reports whether
 * any run or queued job remains. Image rows are saved in batches of 100 files to keep the
 * in-memory dataset small.
 */
using System;
using System.IO;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using SilentImageUtilities;
using SilentImageDialogs;
using CalbemexData;
using CalbemexData.Properties;

namespace SilentImage
{
    /// <summary>
    /// Has no state beyond the read-only settings below and the shared counter, so any instance can
    /// start a sync.
    /// </summary>
    public class DatabaseSync
    {
        /// <summary>
        /// Static, so it is shared by every instance and every pool thread: the syncs that run, a
        /// queued location sync counted from when it is queued, so none ends the others' count.
        /// </summary>
        private static int syncsInProgress = 0;

        /// <summary>
        /// Folders and location names starting with this text, compared after lowering case, are
        /// never treated as sites or locations.
        /// </summary>
        private readonly string mapDataFolder = "mapdata";
        /// <summary>
        /// A site folder whose name ends with this text, ignoring case, is flagged as a favorite
        /// and gets the special setup below when it has no .ini file.
        /// </summary>
        private readonly string favoritesFolderName = "My Favorite CALBEMEX Images";
        private readonly int maxNameLength = 255;
        /// <summary>
        /// Number of files per progress bar step.
        /// </summary>
        private readonly int syncTickSize = 10;
        /// <summary>
        /// Number of files processed before image and keyword rows are saved and cleared.
        /// </summary>
        private readonly int syncSaveBatchSize = 100;

        #region Api
        /// <summary>
        /// Volatile.Read lets the UI thread see counts written by pool threads without taking a
        /// lock.
        /// </summary>
        public static bool IsSyncInProgress
        {
            get
            {
                return Volatile.Read(ref DatabaseSync.syncsInProgress) > 0;
            }
        }
        /// <summary>
        /// The main API call for initiating a sync of the whole database (including keywords, sites, locations and images)
        /// </summary>
        /// <param name="forceSynchronous">If true, the sync will occur on the current thread; otherwise, it will be 
        /// queued up on a background thread.</param>
        public void SyncAll(bool forceSynchronous)
        {
            // This outer count keeps IsSyncInProgress true during the folder scan, before any
            // location job has been counted.
            Interlocked.Increment(ref DatabaseSync.syncsInProgress);

            //Read and create sites and locations from the image repository
            databaseSyncSitesAndLocations();

            // Imports the legacy preference file only when the database holds no preferences for
            // the current Windows user.
            databaseSyncUserPrefs();

            // Held open while keywords are read and sites are synced; each location job opens its
            // own separate connection.
            using (SqlCeConnection conn = new SqlCeConnection(Settings.Default.DatabaseConnectionString))
            {
                conn.Open();

                //Read and create keywords from silentimage's dat file
                KeywordDefinitions.Instance().ReadKeywordDefinitions();

                //For each site, sync the site's images.
                CalbemexMapViewDataSet ds = new CalbemexMapViewDataSet();
                // A new dataset is filled here, so it includes the site rows the scan above has
                // just saved.
                ds.GetAllSitesInPath(GlobalFunctions.GetCurrentImageStorageFolder());
                foreach (CalbemexMapViewDataSet.SiteRow siteRow in ds.Site)
                {
                    // With forceSynchronous false each location is only queued, so this loop and
                    // the method can finish while jobs are still running.
                    SyncSite(siteRow.site_id, forceSynchronous);
                }
            }

            GC.Collect();
            // Releases only the outer count; queued location jobs still hold their own.
            Interlocked.Decrement(ref DatabaseSync.syncsInProgress);
        }

        /// <summary>
        /// Scans the storage folder and then syncs only the sites that scan just created, always
        /// synchronously on the calling thread.
        /// </summary>
        public void SyncNewSites()
        {
            Dictionary<string, string> newSites = databaseSyncSitesAndLocations();
            foreach (KeyValuePair<string, string> siteIdPair in newSites)
            {
                this.SyncSite(siteIdPair.Key, true);
            }
        }

        /// <summary>
        /// Normal sync: forceUpdate is false.
        /// </summary>
        public void SyncSite(string siteId, bool forceSynchronous)
        {
            this.syncSiteImageData(siteId, forceSynchronous, false);
            GC.Collect();
        }

        /// <summary>
        /// Runs synchronously with forceUpdate true, which is passed through to
        /// Metadata.EnsureLatestImageDataIsInDatabase for every file.
        /// </summary>
        public void ReSyncSite(string siteId)
        {
            this.syncSiteImageData(siteId, true, true);
        }
        #endregion

        #region Internals
        /// <summary>
        /// Look on the file system for new sites and update the database with them
        /// </summary>
        private Dictionary<string, string> databaseSyncSitesAndLocations()
        {
            // Maps each new site_id to its site name; only sites created during this call are
            // added.
            Dictionary<string, string> newSites = new Dictionary<string, string>();

            CalbemexMapViewDataSet ds = new CalbemexMapViewDataSet();
            string currentStorageFolder = GlobalFunctions.GetCurrentImageStorageFolder();
            ds.CleanupExtraFavoritesSites(currentStorageFolder);
            ds.GetAllSitesInPath(currentStorageFolder);

            string tmp;
            // Every immediate subfolder of the storage folder is a candidate site.
            foreach (string dir in Directory.GetDirectories(currentStorageFolder))
            {
                // The storage folder ends with a separator, so removing it leaves the bare folder
                // name: "C:\Images\North Field" gives "North Field".
                tmp = dir.Replace(currentStorageFolder, String.Empty);
                if (!tmp.ToLower().StartsWith(this.mapDataFolder))
                {
                    CalbemexMapViewDataSet.SiteRow siteRow = null;
                    // DataTable.Select needs single quotes doubled inside string literals, so a
                    // folder named O'Hare is matched as 'O''Hare'.
                    if (ds.Site.Select(String.Format(CultureInfo.InvariantCulture, "site_name = '{0}' AND site_path = '{1}'", tmp.Replace("'", "''"), currentStorageFolder.Replace("'", "''"))).Length == 0)
                    {
                        siteRow = ds.Site.NewSiteRow();
                        // A new site starts with a fresh GUID, a fixed default map position and
                        // zoom level, and is marked online.
                        siteRow.site_id = Guid.NewGuid().ToString();
                        siteRow.online_last_pos_latitude = 38;
                        siteRow.online_last_pos_longitude = -92;
                        siteRow.online_zoom_level = 4;
                        // Names are cut to fit the column, 255 characters, the longest folder name
                        // the file system allows, so the name still leads to the folder.
                        if (tmp.Length > this.maxNameLength)
                            siteRow.site_name = tmp.Substring(0, maxNameLength);
                        else
                            siteRow.site_name = tmp;
                        siteRow.site_path = currentStorageFolder;
                        siteRow.online_ind = true;
                        ds.Site.AddSiteRow(siteRow);
                        // Recorded so SyncNewSites can sync just this site afterwards.
                        newSites.Add(siteRow.site_id, siteRow.site_name);
                    }
                    else
                    {
                        // An existing site is looked up by name alone and its stored locations are
                        // loaded, so the duplicate checks below see locations already in the
                        // database.
                        siteRow = ds.Site.FindBysite_id(ds.Site.Select(String.Format(CultureInfo.InvariantCulture, "site_name = '{0}'", tmp.Replace("'", "''")))[0]["site_id"].ToString());
                        ds.LoadLocationBySiteId(siteRow.site_id);
                    }

                    //  a site in the favorites folder is marked as a favorite
                    if (tmp.EndsWith(this.favoritesFolderName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Applied to new and existing sites alike.
                        siteRow.favorite_ind = true;
                    }

                    //  parse the .ini file and grab any additional useful info (image masks, zoom lvls, etc)
                    string siteIniFile = Path.Combine(dir, tmp + ".ini");
                    // The .ini file sits inside the site folder and shares its name, e.g. "North
                    // Field\North Field.ini": the first line is the map image path, the second a
                    // location count, then one line per location.
                    if (File.Exists(siteIniFile))
                    {
                        StreamReader sr = null;
                        try
                        {
                            sr = File.OpenText(siteIniFile);


                            //  first line is the local path of the map image
                            string tmpImgPath = sr.ReadLine();
                            // Stored only when the named image file exists; otherwise the row
                            // keeps its current value.
                            if( !string.IsNullOrEmpty( tmpImgPath ) && File.Exists( tmpImgPath ))
                            {
                                siteRow.local_map_image_path = tmpImgPath;
                            }


                            //  get the number of locations described in this file, none where it is not a number
                            int numLocations;
                            // If the line is missing or not a number, TryParse leaves numLocations
                            // at 0 and no location lines are read.
                            int.TryParse(sr.ReadLine(), NumberStyles.Integer, CultureInfo.InvariantCulture, out numLocations);
                            string locationName = String.Empty;
                            int locationResolution = 0;
                            short locationX = 0;
                            short locationY = 0;
                            CalbemexMapViewDataSet.LocationRow locationRow = null;
                            // Reads exactly numLocations lines; past the end of file ReadLine
                            // returns null, parseLocation yields a null name and the entry is
                            // skipped.
                            for (int x = 0; x < numLocations; x++)
                            {
                                // On a malformed line the outputs keep their defaults (null name,
                                // 0,0), and the line is skipped.
                                this.parseLocation(sr.ReadLine(), out locationName, out locationResolution, out locationX, out locationY);

                                if (locationName != null && !locationName.ToLower().StartsWith(this.mapDataFolder))
                                {
                                    // Locations are matched by site and name, so a name listed
                                    // twice updates one row instead of adding two.
                                    if (ds.Location.Select(
                                            String.Format(CultureInfo.InvariantCulture, 
                                                          "site_id = '{0}' AND location_name = '{1}'", 
                                                          siteRow.site_id, 
                                                          locationName.Replace("'", "''"))).Length == 0)
                                    {
                                        locationRow = ds.Location.NewLocationRow();
                                        locationRow.location_id = Guid.NewGuid().ToString();
                                        locationRow.site_id = siteRow.site_id;
                                        if (locationName.Length > this.maxNameLength)
                                            locationRow.location_name = locationName.Substring(0, this.maxNameLength);
                                        else
                                            locationRow.location_name = locationName;
                                        ds.Location.AddLocationRow(locationRow);
                                    }
                                    else
                                    {
                                        // Reuses the existing row so its coordinates can be
                                        // updated.
                                        locationRow = ds.Location.FindBylocation_id(
                                            ds.Location.Select(
                                                String.Format(
                                                    CultureInfo.InvariantCulture, "site_id = '{0}' AND location_name = '{1}'", 
                                                    siteRow.site_id, locationName.Replace("'", "''")))[0]["location_id"].ToString());
                                    }

                                    // add this info in
                                    if (locationX >= 0 && locationY >= 0)
                                    {
                                        // A negative coordinate leaves the stored position
                                        // unchanged; a line that failed to parse after its name
                                        // was read still arrives here with 0,0.
                                        locationRow.local_x = locationX;
                                        locationRow.local_y = locationY;
                                    }
                                }//End if
                            }//End for

                            // Subfolders not named in the .ini are also added as locations.
                            addSiteFoldersAsLocations(ds, siteRow);
                        }
                        catch (IOException)
                        {
                            //IGNORE any IO issues, as these will just cause us not to do an initial set up and catch an exception later in the program.
                        }
                        finally
                        {
                            if (sr != null)
                            {
                                // Closed whether or not the read failed.
                                sr.Close();
                            }
                        }
                    }
                    else if (tmp.EndsWith(this.favoritesFolderName, StringComparison.InvariantCultureIgnoreCase) && DataRowState.Added == siteRow.RowState)
                    {
                        // pre-populate the map data locations for this favorites site
                        siteRow.local_map_image_path = String.Empty;
                        // Only for a favorites site just created and without an .ini: loose files
                        // at the site's top level are moved into a subfolder named after the site,
                        // e.g. "...\My Favorite CALBEMEX Images\My Favorite CALBEMEX Images\", and
                        // a location of that name is added; any error abandons the rest of this
                        // setup silently.
                        try
                        {
                            string locName = siteRow.site_name;
                            string baseFolder = siteRow.site_path + siteRow.site_name + Path.DirectorySeparatorChar;
                            string locationFolder = baseFolder + locName + Path.DirectorySeparatorChar;
                            if (!Directory.Exists(locationFolder))
                            {
                                Directory.CreateDirectory(locationFolder);
                            }
                            // Only files are moved, not subfolders; File.Move throws if a file of
                            // that name already exists in the target, which ends the setup through
                            // the empty catch.
                            foreach (string fileName in Directory.GetFiles(baseFolder))
                            {
                                File.Move(fileName, String.Format(CultureInfo.InvariantCulture, @"{0}{1}", locationFolder, Path.GetFileName(fileName)));
                            }

                            //  create the population location for the sites that aren't setup as an on-line site
                            if (ds.Location.Select(
                                    String.Format(CultureInfo.InvariantCulture, 
                                                  "site_id = '{0}' AND location_name = '{1}'", 
                                                  locName.Replace("'", "''"), 
                                                  "\\")).Length == 0)
                            {
                                CalbemexMapViewDataSet.LocationRow newRow = null;
                                newRow = ds.Location.NewLocationRow();
                                newRow.location_id = Guid.NewGuid().ToString();
                                newRow.site_id = siteRow.site_id;
                                newRow.location_name = locName;
                                ds.Location.AddLocationRow(newRow);
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                    else if (!tmp.EndsWith(this.favoritesFolderName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // A non-favorite site without an .ini gets only its subfolders as
                        // locations; an existing favorites site without an .ini gets no new
                        // locations.
                        addSiteFoldersAsLocations(ds, siteRow);
                    }

                    // Saved once per site folder, the site before the locations that refer to it
                    // by site_id.
                    ds.SaveSite();
                    ds.SaveLocation();
                }
            }//End for

            return newSites;
        }
          /// <summary>
        /// Adds the folders of a site as locations when they are not yet known
        /// </summary>
        private void addSiteFoldersAsLocations(CalbemexMapViewDataSet ds, CalbemexMapViewDataSet.SiteRow siteRow)
        {
            //  load all the folders that exist for the site, and add as locations if they don't already exist
            string location = string.Empty;
            CalbemexMapViewDataSet.LocationRow newRow = null;

            // The site folder is found by combining the stored site path and name.
            foreach (string dir in Directory.GetDirectories(System.IO.Path.Combine(siteRow.site_path, siteRow.site_name)))
            {
                location = GlobalFunctions.GetLocation(dir);
                // The check also sees rows added from the .ini earlier in this pass, so a folder
                // with the same name as an .ini entry is not added twice.
                if (!location.ToLower().StartsWith(this.mapDataFolder) &&
                    ds.Location.Select(
                        String.Format(CultureInfo.InvariantCulture, 
                                        "site_id = '{0}' AND location_name = '{1}'", 
                                        siteRow.site_id, 
                                        location.Replace("'", "''"))).Length == 0)
                {
                    newRow = ds.Location.NewLocationRow();
                    newRow.location_id = Guid.NewGuid().ToString();
                    newRow.site_id = siteRow.site_id;

                    if (location.Length > this.maxNameLength)
                        newRow.location_name = location.Substring(0, this.maxNameLength);
                    else
                        newRow.location_name = location;
                    ds.Location.AddLocationRow(newRow);
                }
            }
        }

        /// <summary>
        /// Parses a location line of the form name-file-res-(x,y). For
        /// "Gate-gate_hi.jpg-2-(120,45)" the name is "Gate", the file text is stepped over, the
        /// resolution is 2, x is 120 and y is 45. The name ends at the first hyphen, so a name
        /// containing '-' comes back shortened.
        /// </summary>
        private void parseLocation(string str, out string locName, out int locRes, out short locX, out short locY)
        {
            int pos = 0;
            int nextPos = 0;

            // Defaults returned when nothing parses; a failure partway keeps the fields already
            // filled, e.g. a bad x leaves the name and resolution set with 0,0 coordinates.
            locName = null;
            locX = 0;
            locY= 0;
            locRes = 1;
            
            try
            {
                //  first the name
                pos = str.IndexOf("-", pos, str.Length, StringComparison.InvariantCultureIgnoreCase);
                // A line without a hyphen gives -1 here and Substring throws, so the name stays
                // null; a null line fails the same way.
                locName = str.Substring(0, pos);

                //  next the hi-res file
                pos++;
                nextPos = str.IndexOf("-", pos, str.Length - pos, StringComparison.InvariantCultureIgnoreCase);
                // The file name is located only to move past it; its text is not kept.
                str.Substring(pos, nextPos - pos);

                //  next the res
                nextPos++;
                pos = str.IndexOf("-", nextPos, str.Length - nextPos, StringComparison.InvariantCultureIgnoreCase);
                locRes = Convert.ToInt32(str.Substring(nextPos, pos - nextPos), 10);

                //  next the x
                pos++;
                nextPos = str.IndexOf("(", pos, str.Length - pos, StringComparison.InvariantCultureIgnoreCase);
                nextPos++;
                pos = str.IndexOf(",", nextPos, str.Length - nextPos, StringComparison.InvariantCultureIgnoreCase);
                // Convert.ToInt16 throws on values outside the short range, leaving x and y at 0.
                locX = Convert.ToInt16(str.Substring(nextPos, pos - nextPos), 10);

                //  next the y
                pos++;
                nextPos = str.IndexOf(")", pos, str.Length - pos, StringComparison.InvariantCultureIgnoreCase);
                locY = Convert.ToInt16(str.Substring(pos, nextPos - pos), 10);
            }
            catch (Exception)
            {
                //IGNORE
            }
        }

        /// <summary>
        /// Creates one job per existing location folder of the site and runs it inline or on the
        /// thread pool; folders that no longer exist are skipped without a job.
        /// </summary>
        private void syncSiteImageData(string siteId, bool forceSynchronous, bool forceUpdate)
        {
            bool showProgressbar = false;
            if (forceSynchronous)
            {
                // The progress bar is only for synchronous runs; a preference value other than
                // "true" or "false" makes Convert.ToBoolean throw.
                showProgressbar = Convert.ToBoolean(UserPrefs.GetInstance().Get("ShowSyncProgress", "true"), CultureInfo.InvariantCulture);
            }

            CalbemexMapViewDataSet ds = new CalbemexMapViewDataSet();
            // Loads just this site and its locations, so the outer loop sees at most the one site.
            ds.LoadSiteBySiteId(siteId);		//	get stored rows
            ds.LoadLocationBySiteId(siteId);	//	get stored rows

            //  for each location in the site, generate a database of all the image files
            foreach (CalbemexMapViewDataSet.SiteRow siteRow in ds.Site)
            {
                
                foreach (CalbemexMapViewDataSet.LocationRow locationRow in siteRow.GetLocationRows())
                {
                    // Site path already ends with a separator: "C:\Images\" + "North Field" + separator
                    // + "Gate".
                    string locationFolderWithFullPath = string.Format(CultureInfo.InvariantCulture, 
                                                                       "{0}{1}{3}{2}",
                                                                       siteRow.site_path,
                                                                       siteRow.site_name,
                                                                       locationRow.location_name,
                                                                       Path.DirectorySeparatorChar);

                    if (Directory.Exists(locationFolderWithFullPath))
                    {
                        LocationObject locationObject = new LocationObject();
                        locationObject.locationId = locationRow.location_id;
                        locationObject.locationName = locationRow.location_name;
                        locationObject.siteName = siteRow.site_name;
                        // DataSet.Clone copies the schema but no rows, so each job fills its own
                        // empty tables and no dataset is shared across pool threads.
                        locationObject.ds = (CalbemexMapViewDataSet)ds.Clone();
                        locationObject.showProgressbar = showProgressbar;
                        locationObject.locationFolderWithFullPath = locationFolderWithFullPath;
                        locationObject.forceImageSyncUpdate = forceUpdate;
                        // Not opened here; syncImageData opens it and disposes it when the job
                        // ends.
                        locationObject.conn = new SqlCeConnection(Settings.Default.DatabaseConnectionString);
                        // Paired with the decrement at the end of syncImageData.
                        Interlocked.Increment(ref DatabaseSync.syncsInProgress);
                        if (forceSynchronous)
                        {
                            this.syncImageData(locationObject);
                        }
                        else
                        {
                            // Returns at once; the job runs later on a pool thread with its own
                            // dataset and connection.
                            ThreadPool.QueueUserWorkItem(syncImageData, locationObject);
                        }
                    }
                }
            }
        }
        
     
        /// <summary>
        /// Takes object so it matches the thread pool's WaitCallback signature; the same code
        /// serves the synchronous path.
        /// </summary>
        private void syncImageData(object o)
        {
            LocationObject locationObject = o as LocationObject;

            CalbemexMapViewDataSet ds = locationObject.ds;
            bool showProgressbar = locationObject.showProgressbar;

            // The using block disposes the job's connection when the job ends.
            using (SqlCeConnection conn = locationObject.conn)
            {
                conn.Open();

                string lFullPath = locationObject.locationFolderWithFullPath;
                if (Directory.Exists(lFullPath))
                {
                    string[] filenames = GlobalFunctions.GetImageAndVideoFiles(lFullPath, false);
                    
                    try
                    {
                        if (showProgressbar)
                        {
                            // The step total is files divided by ten plus two, e.g. 250 files give
                            // 27.
                            ProgressDialog.Instance().ShowTaskLabel("Updating Image Data");
                            //  + 2: to account for the batches and one more for the final save
                            ProgressDialog.Instance().Start(locationObject.siteName + " / " + locationObject.locationName, filenames.Length / this.syncTickSize + 2);
                        }

                        // tenth counts files toward the next progress step, hundreth counts files
                        // since the last save.
                        int tenth = 0;
                        int hundreth = 0;
                        foreach (string fullFileNameAndPath in filenames)
                        {
                            hundreth += 1;
                            tenth += 1;
                            if (tenth == this.syncTickSize)
                            {
                                if (showProgressbar)
                                {
                                    ProgressDialog.Instance().Step();
                                }
                                tenth = 0;
                            }

                            Metadata.EnsureLatestImageDataIsInDatabase(locationObject.locationId, fullFileNameAndPath, ds, conn, true, locationObject.forceImageSyncUpdate);
                            // After 100 files the images and applied keywords are saved and the
                            // three tables cleared, so memory does not grow with the size of the
                            // folder.
                            if (hundreth >= this.syncSaveBatchSize)//Don't save every file.  Save every syncSaveBatchSize files, clear the buffers, and start fresh
                            {
                                ds.SaveImage();
                                
                                //  record the filter updates
                                if (showProgressbar)
                                {
                                    ProgressDialog.Instance().Step();
                                }
                                ds.SaveAppliedKeywords();
                                ds.Image_Keyword_Chosen_Value.Clear();
                                ds.Image_Keyword.Clear();
                                ds.Image.Clear();
                                hundreth = 0;
                            }

                        }//end for each filename
                        if (showProgressbar)
                        {
                            ProgressDialog.Instance().Step();
                        }
                        // Saves the rows left after the last full batch: 50 for 250 files, none
                        // for exactly 200.
                        ds.SaveImage();

                        //  record the filter updates
                        if (showProgressbar)
                        {
                            ProgressDialog.Instance().Step();
                        }
                        ds.SaveAppliedKeywords();
                        ds.Image_Keyword_Chosen_Value.Clear();
                        ds.Image_Keyword.Clear();
                        ds.Image.Clear();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                    finally
                    {
                        if (showProgressbar)
                        {
                            // Stops the progress bar whether or not the loop failed.
                            ProgressDialog.Instance().Stop();
                        }
                    }
                }//End if dir exists
            }

            // Runs whether or not the folder still existed, balancing the increment made when this
            // job was created.
            Interlocked.Decrement(ref DatabaseSync.syncsInProgress);
        }

        #region User Pref Sync Functions
        /// <summary>
        /// One-time import of the INI-style userprefs.cfg in the user's application data folder,
        /// done only when the database holds no preferences for this Windows user.
        /// </summary>
        private void databaseSyncUserPrefs()
        {
            CalbemexMapViewDataSet ds = new CalbemexMapViewDataSet();
            ds.LoadUserPrefsByUser(Environment.UserName);

            if (ds.User_Pref.Rows.Count == 0)
            {
                string filename = Path.Combine(Application.UserAppDataPath, "userprefs.cfg");
          
                try
                {
                    if (File.Exists(filename))
                    {
                        StreamReader sr = new StreamReader(filename);
                        string s;
                        string groupname = "";
                        string fieldname;
                        string data;
                        int x = 0;
                        while ((s = sr.ReadLine()) != null) {
                            s = s.Trim();
                            // A trimmed line of more than two characters in square brackets, e.g.
                            // "[Display]", starts a group; the group name is not part of the
                            // stored key.
                            if ((s.Length > 2) && (s[0] == '[') && (s[s.Length - 1] == ']')) {
                                groupname = s.Substring(1, (s.Length - 2)).Trim();
                            } else if ((s.Length > 2) && (groupname.Length > 0)) {
                                x = s.IndexOf("=", 0, s.Length, System.StringComparison.InvariantCultureIgnoreCase);
                                // The '=' must exist and not be last: "ShowSyncProgress=false"
                                // stores field "ShowSyncProgress" with data "false", while "Key="
                                // is skipped; lines before the first group or of two characters or
                                // fewer are ignored.
                                if (x >= 0 && x < (s.Length - 1))
                                {
                                    fieldname = s.Substring(0, x);
                                    data = s.Substring(x + 1,s.Length - (x + 1));
                                    UserPrefs.GetInstance().Set(fieldname, data);
                                }
                            }
                        }//End while not null
                        sr.Close();
                    }
                }
                catch (Exception ex)
                {
                    // An unreadable file is reported and the import continues, leaving defaults
                    // for anything not set.
                    MessageBox.Show(
                        String.Format(
                            CultureInfo.CurrentCulture,
                            "{0} was unable to access the file containing the user's settings.  Please contact your IT department, " +
                            "or examine the troubleshooting documentation for {0}.  Default settings will be used instead.  Following is an " +
                            "explanation of the error:\n{1}",
                            GlobalFunctions.GetAppName(),
                            ex.Message),
                        "Error Accessing Configurations");
                }

                // Called whether the file was read, missing or failed to read.
                UserPrefs.GetInstance().Save();
            }
        }//End databaseSyncUserPrefs
        #endregion 

        #endregion
    }

    /// <summary>
    /// object containing info regarding an individual location
    /// used to pass along info to a thread during sync
    /// </summary>
    public class LocationObject
    {
        /// <summary>
        /// Fields filled by syncSiteImageData before the job is run or queued; the job only reads
        /// them.
        /// </summary>
        public string locationId;
        public string locationName;
        public string siteName;
        /// <summary>
        /// A per-job schema-only copy, never shared with another job.
        /// </summary>
        public CalbemexMapViewDataSet ds;
        /// <summary>
        /// Only true for synchronous runs with the preference switched on.
        /// </summary>
        public bool showProgressbar;
        public string locationFolderWithFullPath;
        /// <summary>
        /// Passed as the last argument to Metadata.EnsureLatestImageDataIsInDatabase for every file
        /// in the folder.
        /// </summary>
        public bool forceImageSyncUpdate;
        /// <summary>
        /// Unopened when handed over; the job opens it and disposes it.
        /// </summary>
        public SqlCeConnection conn;
    }
}
