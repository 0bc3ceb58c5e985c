using UnityEngine;
using System;
using System.Collections.Generic;

namespace Bingo.Talrorex
{
    /// <summary>
    /// Splits a CSV text asset into rows of cells. The first row is the header and is left out of
    /// GetDataList. Blank lines are skipped.
    /// </summary>
    public class DataLoader
    {
        private List<string[]> dataList = new List<string[]>();

        public DataLoader(TextAsset csv)
        {
            if (csv == null)
            {
                Debug.LogError("DataLoader: the CSV asset is missing");
                return;
            }

            List<string[]> rows = Parse(csv.text);
            for (int i = 1; i < rows.Count; i++)
            {
                dataList.Add(rows[i]);
            }
        }

        /// <summary>
        /// The data rows, without the header.
        /// </summary>
        public List<string[]> GetDataList
        {
            get { return dataList; }
        }

        /// <summary>
        /// Every non-blank row of the text, header included, its cells trimmed.
        /// </summary>
        internal static List<string[]> Parse(string text)
        {
            List<string[]> rows = new List<string[]>();
            foreach (string line in text.Split('\n'))
            {
                if (line.Trim().Length > 0)
                {
                    rows.Add(Array.ConvertAll(line.Split(','), cell => cell.Trim()));
                }
            }
            return rows;
        }
    }
}
