using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Globalization;
using System.IO;
using System.Text;
using CalbemexData;

namespace SilentImageUtilities
{
    /// <summary>
    /// Reads an image file's data into the dataset's image tables.
    /// </summary>
    public static class Metadata
    {
        /// <summary>
        /// EXIF DateTimeOriginal, "yyyy:MM:dd HH:mm:ss" in ASCII.
        /// </summary>
        private const int propertyDateTimeOriginal = 0x9003;
        /// <summary>
        /// Windows XPKeywords, UTF-16 entries separated by ';', each "Name" or "Name=Value".
        /// </summary>
        private const int propertyXPKeywords = 0x9C9E;

        /// <summary>
        /// Leaves a file whose last write time equals its stored file_date alone, unless forceUpdate.
        /// Otherwise deletes the stored row and its keywords through conn and adds a fresh row, under the
        /// same image_id, to ds.Image, with the defined keywords of a JPEG when readKeywords. The caller
        /// saves ds.
        /// </summary>
        public static void EnsureLatestImageDataIsInDatabase(string locationId, string file, CalbemexMapViewDataSet ds, SqlCeConnection conn, bool readKeywords, bool forceUpdate)
        {
            string imageName = Path.GetFileName(file);
            DateTime fileDate = File.GetLastWriteTime(file);
            DataTable stored = new DataTable();
            using (SqlCeDataAdapter da = new SqlCeDataAdapter("SELECT image_id, file_date FROM Image WHERE location_id = @location_id AND image_name = @image_name", conn))
            {
                da.SelectCommand.Parameters.AddWithValue("@location_id", locationId);
                da.SelectCommand.Parameters.AddWithValue("@image_name", imageName);
                da.Fill(stored);
            }

            CalbemexMapViewDataSet.ImageRow imageRow = ds.Image.NewImageRow();
            imageRow.image_id = Guid.NewGuid().ToString();
            if (stored.Rows.Count > 0)
            {
                if (!forceUpdate && fileDate.Equals(stored.Rows[0]["file_date"]))
                {
                    return;
                }
                imageRow.image_id = (string)stored.Rows[0]["image_id"];
                foreach (string sql in new string[] {
                    "DELETE FROM Image_Keyword_Chosen_Value WHERE image_keyword_id IN (SELECT image_keyword_id FROM Image_Keyword WHERE image_id = @image_id)",
                    "DELETE FROM Image_Keyword WHERE image_id = @image_id",
                    "DELETE FROM Image WHERE image_id = @image_id" })
                {
                    using (SqlCeCommand cmd = new SqlCeCommand(sql, conn))
                    {
                        cmd.Parameters.AddWithValue("@image_id", imageRow.image_id);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            imageRow.location_id = locationId;
            imageRow.image_name = imageName;
            imageRow.file_date = fileDate;
            imageRow.image_date = fileDate;
            ds.Image.AddImageRow(imageRow);

            string extension = Path.GetExtension(file).ToLowerInvariant();
            if (extension == ".jpg" || extension == ".jpeg")
            {
                // Under Mono only FromFile reads the EXIF properties.
                using (System.Drawing.Image image = System.Drawing.Image.FromFile(file))
                {
                    DateTime taken;
                    if (Array.IndexOf(image.PropertyIdList, propertyDateTimeOriginal) >= 0 &&
                        DateTime.TryParseExact(Encoding.ASCII.GetString(image.GetPropertyItem(propertyDateTimeOriginal).Value).TrimEnd('\0'),
                                               "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out taken))
                    {
                        imageRow.image_date = taken;
                    }
                    if (readKeywords && Array.IndexOf(image.PropertyIdList, propertyXPKeywords) >= 0)
                    {
                        addKeywords(ds, imageRow.image_id, Encoding.Unicode.GetString(image.GetPropertyItem(propertyXPKeywords).Value));
                    }
                }
            }
        }

        /// <summary>
        /// Adds an Image_Keyword row for each entry whose name keywords.dat defines, and its
        /// Image_Keyword_Chosen_Value row when the definition lists the entry's value.
        /// </summary>
        private static void addKeywords(CalbemexMapViewDataSet ds, string imageId, string keywords)
        {
            Dictionary<string, string[]> definitions = KeywordDefinitions.Instance().ReadKeywordDefinitions();
            string[] values;
            foreach (string entry in keywords.TrimEnd('\0').Split(';'))
            {
                string[] nameAndValue = entry.Split(new char[] { '=' }, 2);
                if (definitions.TryGetValue(nameAndValue[0].Trim(), out values))
                {
                    CalbemexMapViewDataSet.Image_KeywordRow keywordRow = ds.Image_Keyword.NewImage_KeywordRow();
                    keywordRow.image_keyword_id = Guid.NewGuid().ToString();
                    keywordRow.image_id = imageId;
                    keywordRow.keyword_name = nameAndValue[0].Trim();
                    ds.Image_Keyword.AddImage_KeywordRow(keywordRow);
                    if (nameAndValue.Length > 1 && Array.IndexOf(values, nameAndValue[1].Trim()) >= 0)
                    {
                        CalbemexMapViewDataSet.Image_Keyword_Chosen_ValueRow valueRow = ds.Image_Keyword_Chosen_Value.NewImage_Keyword_Chosen_ValueRow();
                        valueRow.image_keyword_id = keywordRow.image_keyword_id;
                        valueRow.chosen_value = nameAndValue[1].Trim();
                        ds.Image_Keyword_Chosen_Value.AddImage_Keyword_Chosen_ValueRow(valueRow);
                    }
                }
            }
        }
    }
}
