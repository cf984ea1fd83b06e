using System;
using System.Collections.Generic;
using System.IO;

namespace SilentImageUtilities
{
    /// <summary>
    /// The keywords that an image may be tagged with, defined in keywords.dat beside the exe.
    /// </summary>
    public class KeywordDefinitions
    {
        private static readonly KeywordDefinitions instance = new KeywordDefinitions();

        public static KeywordDefinitions Instance()
        {
            return instance;
        }

        /// <summary>
        /// Reads keywords.dat anew: a keyword a line, "Name" or "Name=Value1,Value2" with the values it
        /// may take. No file, no keywords.
        /// </summary>
        /// <returns>The values of each keyword, by its name</returns>
        public Dictionary<string, string[]> ReadKeywordDefinitions()
        {
            Dictionary<string, string[]> definitions = new Dictionary<string, string[]>();
            string filename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "keywords.dat");
            if (File.Exists(filename))
            {
                foreach (string line in File.ReadAllLines(filename))
                {
                    string[] nameAndValues = line.Split(new char[] { '=' }, 2);
                    if (nameAndValues[0].Trim().Length > 0)
                    {
                        definitions[nameAndValues[0].Trim()] = nameAndValues.Length > 1
                            ? Array.ConvertAll(nameAndValues[1].Split(','), value => value.Trim())
                            : new string[0];
                    }
                }
            }
            return definitions;
        }
    }
}
