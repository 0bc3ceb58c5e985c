using UnityEngine;
using System.Collections.Generic;
using System.Text;

namespace Bingo.Talrorex
{
    /// <summary>
    /// Splits a CSV text asset into rows of cells. The first row is the header and is left out of
    /// GetDataList. Cells in double quotes may hold commas, line breaks and doubled quotes ("");
    /// unquoted cells are trimmed. Blank lines are skipped.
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
        /// Every non-blank row of the text, header included.
        /// </summary>
        internal static List<string[]> Parse(string text)
        {
            List<string[]> rows = new List<string[]>();
            if (string.IsNullOrEmpty(text))
            {
                return rows;
            }

            List<string> cells = new List<string>();
            StringBuilder cell = new StringBuilder();
            bool inQuotes = false;
            bool quoted = false;
            int start = text[0] == '\uFEFF' ? 1 : 0;

            for (int i = start; i <= text.Length; i++)
            {
                bool atEnd = i == text.Length;
                char c = atEnd ? '\n' : text[i];

                if (inQuotes && !atEnd)
                {
                    if (c == '"')
                    {
                        if (i + 1 < text.Length && text[i + 1] == '"')
                        {
                            cell.Append('"');
                            i++;
                        }
                        else
                        {
                            inQuotes = false;
                        }
                    }
                    else
                    {
                        cell.Append(c);
                    }
                    continue;
                }

                if (c == '"' && !quoted && cell.ToString().Trim().Length == 0)
                {
                    cell.Length = 0;
                    inQuotes = true;
                    quoted = true;
                }
                else if (c == ',')
                {
                    cells.Add(quoted ? cell.ToString() : cell.ToString().Trim());
                    cell.Length = 0;
                    quoted = false;
                }
                else if (c == '\n' || c == '\r')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }
                    cells.Add(quoted ? cell.ToString() : cell.ToString().Trim());
                    cell.Length = 0;
                    quoted = false;
                    inQuotes = false;

                    if (!IsBlank(cells))
                    {
                        rows.Add(cells.ToArray());
                    }
                    cells.Clear();
                }
                else
                {
                    cell.Append(c);
                }
            }
            return rows;
        }

        private static bool IsBlank(List<string> cells)
        {
            for (int i = 0; i < cells.Count; i++)
            {
                if (cells[i].Length > 0)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
