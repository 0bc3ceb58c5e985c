using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Bingo.Talrorex
{
    /// <summary>
    /// Reads records from CSV listings in Resources/Data. A listing's first row names the fields,
    /// and each later row's first cell names the record.
    /// </summary>
    public static class CSVHandler
    {
        /// <summary>
        /// A new T named rowName whose public fields are set from that row, column by header name.
        /// Columns naming no field, and empty cells, are skipped. Null when the listing or the row
        /// does not exist.
        /// </summary>
        public static T GetInfo<T>(string csvFileName, string rowName) where T : BasicData, new()
        {
            TextAsset listing = Resources.Load("Data/" + csvFileName) as TextAsset;
            if (listing == null)
            {
                return null;
            }

            List<string[]> rows = DataLoader.Parse(listing.text);
            string[] header = rows[0];
            for (int r = 1; r < rows.Count; r++)
            {
                string[] row = rows[r];
                if (row[0] != rowName)
                {
                    continue;
                }

                T info = new T();
                info.name = rowName;
                for (int c = 0; c < header.Length && c < row.Length; c++)
                {
                    FieldInfo field = typeof(T).GetField(header[c], BindingFlags.Instance | BindingFlags.Public);
                    if (field == null || field.IsInitOnly || (row[c].Length == 0 && field.FieldType != typeof(string)))
                    {
                        continue;
                    }
                    field.SetValue(info, DataHandler.ConvertValue(row[c], field.FieldType));
                }
                return info;
            }
            return null;
        }
    }
}
