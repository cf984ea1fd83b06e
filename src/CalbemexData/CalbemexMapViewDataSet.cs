/*
 * Keeps the local database file and moves rows between it and the dataset's typed tables.
 * Program.Main calls CreateDatabase first, which builds the file from a script when it is absent.
 * The Load methods append stored rows whose one column equals a value, and the Save methods push
 * each table's pending row changes. CleanupExtraFavoritesSites deletes directly in the database,
 * so rows already loaded into the tables stay as they were.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Globalization;
using System.IO;
using CalbemexData.Properties;

namespace CalbemexData
{
    /// <summary>
    /// Loads and saves the typed tables, whose class the build generates from CalbemexMapViewDataSet.xsd.
    /// Every member opens its own connection to the local database.
    /// </summary>
    public partial class CalbemexMapViewDataSet
    {
        #region Database
        /// <summary>
        /// Creates the local database from CalbemexMapView.sql, which ships beside the exe, when its file
        /// is missing.
        /// </summary>
        public static void CreateDatabase()
        {
            // Takes the folder that the connection string's |DataDirectory| token resolves to, or
            // the exe folder when the domain sets none, so the check below looks where the
            // database is opened.
            string dataDirectory = AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? AppDomain.CurrentDomain.BaseDirectory;
            // An existing file skips both creation and the script, so changes to the script never
            // reach a database that was already made.
            if (File.Exists(Path.Combine(dataDirectory, "CalbemexMapView.sdf")))
            {
                return;
            }
            new SqlCeEngine(Settings.Default.DatabaseConnectionString).CreateDatabase();
            using (SqlCeConnection conn = new SqlCeConnection(Settings.Default.DatabaseConnectionString))
            {
                conn.Open();
                // The script is cut at every ';', so that character may appear only between
                // statements; "CREATE TABLE A (...); CREATE TABLE B (...);" gives three pieces,
                // and the last one is blank.
                foreach (string statement in File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CalbemexMapView.sql")).Split(';'))
                {
                    if (statement.Trim().Length > 0)
                    {
                        using (SqlCeCommand cmd = new SqlCeCommand(statement, conn))
                        {
                            // A statement that throws ends the loop with the file already created,
                            // so the next run returns at the existence check.
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
        }
        #endregion

        #region Load
        public void GetAllSitesInPath(string path)
        {
            // Matches site_path exactly, so a folder with a trailing separator and the same folder
            // without one are different paths.
            this.fill(this.Site, "site_path", path);
        }

        public void LoadSiteBySiteId(string siteId)
        {
            this.fill(this.Site, "site_id", siteId);
        }

        public void LoadLocationBySiteId(string siteId)
        {
            this.fill(this.Location, "site_id", siteId);
        }

        public void LoadUserPrefsByUser(string userName)
        {
            this.fill(this.User_Pref, "user_name", userName);
        }

        /// <summary>
        /// Adds to the table the stored rows whose column holds the value.
        /// </summary>
        private void fill(DataTable table, string column, string value)
        {
            // The table and column names go into the SQL text and only the value is a parameter,
            // so column must be a column of that table.
            using (SqlCeConnection conn = new SqlCeConnection(Settings.Default.DatabaseConnectionString))
            using (SqlCeDataAdapter da = new SqlCeDataAdapter(String.Format(CultureInfo.InvariantCulture, "SELECT * FROM {0} WHERE {1} = @value", table.TableName, column), conn))
            {
                da.SelectCommand.Parameters.AddWithValue("@value", value);
                // Fill opens and closes the connection itself and adds to the rows the table
                // already holds, without clearing it.
                da.Fill(table);
            }
        }
        #endregion

        #region Save
        /// <summary>
        /// Deletes the favorites sites stored under another storage folder than path, with their
        /// locations, images and keywords.
        /// </summary>
        public void CleanupExtraFavoritesSites(string path)
        {
            string sites = "SELECT site_id FROM Site WHERE favorite_ind = 1 AND site_path <> @path";
            string locations = "SELECT location_id FROM Location WHERE site_id IN (" + sites + ")";
            string images = "SELECT image_id FROM Image WHERE location_id IN (" + locations + ")";
            string keywords = "SELECT image_keyword_id FROM Image_Keyword WHERE image_id IN (" + images + ")";
            using (SqlCeConnection conn = new SqlCeConnection(Settings.Default.DatabaseConnectionString))
            {
                conn.Open();
                // Children are deleted before parents, and Site rows go last because every earlier
                // subquery reaches its rows through them; deleting them first would leave the
                // other deletes matching nothing.
                foreach (string sql in new string[] {
                    "DELETE FROM Image_Keyword_Chosen_Value WHERE image_keyword_id IN (" + keywords + ")",
                    "DELETE FROM Image_Keyword WHERE image_keyword_id IN (" + keywords + ")",
                    "DELETE FROM Image WHERE image_id IN (" + images + ")",
                    "DELETE FROM Location WHERE location_id IN (" + locations + ")",
                    "DELETE FROM Site WHERE site_id IN (" + sites + ")" })
                {
                    using (SqlCeCommand cmd = new SqlCeCommand(sql, conn))
                    {
                        cmd.Parameters.AddWithValue("@path", path);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        public void SaveSite()
        {
            save(this.Site);
        }

        public void SaveLocation()
        {
            save(this.Location);
        }

        public void SaveImage()
        {
            save(this.Image);
        }

        public void SaveAppliedKeywords()
        {
            // Image_Keyword rows are written before the chosen-value rows that carry their
            // image_keyword_id.
            save(this.Image_Keyword);
            save(this.Image_Keyword_Chosen_Value);
        }

        public void SaveUserPrefs()
        {
            save(this.User_Pref);
        }

        /// <summary>
        /// Writes the table's added, changed and deleted rows to the database.
        /// </summary>
        private static void save(DataTable table)
        {
            using (SqlCeConnection conn = new SqlCeConnection(Settings.Default.DatabaseConnectionString))
            using (SqlCeDataAdapter da = new SqlCeDataAdapter("SELECT * FROM " + table.TableName, conn))
            using (SqlCeCommandBuilder cb = new SqlCeCommandBuilder(da))
            {
                // Update writes each row according to its RowState and then accepts the changes,
                // so calling a Save method again writes nothing until rows change.
                da.Update(table);
            }
        }
        #endregion
    }
}
