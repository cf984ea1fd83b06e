/*
 * Loads the current user's User_Pref rows once, when GetInstance is first called, and serves Get
 * and Set from that table. Changes reach the database only through Save.
 */
using System;
using CalbemexData;

namespace SilentImageUtilities
{
    /// <summary>
    /// The current user's preferences, one set per process, kept in the User_Pref table.
    /// </summary>
    public class UserPrefs
    {
        private static UserPrefs instance;
        private readonly CalbemexMapViewDataSet ds = new CalbemexMapViewDataSet();

        private UserPrefs()
        {
            ds.LoadUserPrefsByUser(Environment.UserName);
        }

        public static UserPrefs GetInstance()
        {
            if (instance == null)
            {
                instance = new UserPrefs();
            }
            return instance;
        }

        public string Get(string name, string defaultValue)
        {
            CalbemexMapViewDataSet.User_PrefRow row = ds.User_Pref.FindByuser_namepref_name(Environment.UserName, name);
            // A stored null pref_value counts as missing, so the caller's default comes back.
            return row == null || row.Ispref_valueNull() ? defaultValue : row.pref_value;
        }

        public void Set(string name, string value)
        {
            CalbemexMapViewDataSet.User_PrefRow row = ds.User_Pref.FindByuser_namepref_name(Environment.UserName, name);
            // A new row is marked Added and a changed one Modified, so Save inserts the first and
            // updates the second.
            if (row == null)
            {
                ds.User_Pref.AddUser_PrefRow(Environment.UserName, name, value);
            }
            else
            {
                row.pref_value = value;
            }
        }

        /// <summary>
        /// Stores the prefs set since the last save.
        /// </summary>
        public void Save()
        {
            ds.SaveUserPrefs();
        }
    }
}
