using System.Data;
using System.IO;
using System;

namespace NorleRio
{
    public static class Export
    {
        /// <summary>
        /// The file name comes from a temp file name, for example "tmpA1B2.tmp" becomes
        /// "tmpA1B2.csv". Only the name is returned, not the folder; it is empty when writing failed.
        /// </summary>
        public static string ExportCSV(DataTable data, string aPath)
        {
            var tf = Path.GetTempFileName();
            myFile.Delete(tf);
            if (!aPath.EndsWith("\\")) {
                aPath = aPath + "\\";
            }
            string fn = Path.GetFileNameWithoutExtension(tf) + ".csv";
            try
            {
                // FileMode.OpenOrCreate does not truncate, so an old, longer file would keep
                // trailing content unless it is deleted first.
                if (myFile.Exists(aPath + "\\" + fn)) {
                    myFile.Delete(aPath + "\\" + fn);
                }
                using (FileStream fs = new FileStream(aPath + "\\" + fn, FileMode.OpenOrCreate))
                {
                    using (StreamWriter wr = new StreamWriter(fs))
                    {
                        string heading = string.Empty;
                        for (int teller = 0; teller < data.Columns.Count; teller++)
                        {
                            // Fields are joined with commas; CsvField quotes those that need it.
                            if (teller > 0) heading = heading + ",";
                            heading = heading + CsvField(data.Columns[teller].ColumnName);
                        }
                        wr.WriteLine(heading);

                        foreach (DataRow r in data.Rows)
                        {
                            heading = string.Empty;
                            for (int teller = 0; teller < data.Columns.Count; teller++)
                            {
                                if (teller > 0) heading = heading + ",";
                                // Database nulls arrive as DBNull, whose ToString() is empty.
                                heading = heading + CsvField(r[teller] == null ? string.Empty : r[teller].ToString());
                            }
                            wr.WriteLine(heading);
                        }
                    }
                }
            }
            catch { fn = string.Empty; }
            return fn;
        }

        // A field holding a comma, a quote or a line break is quoted, its quotes doubled.
        private static string CsvField(string field)
        {
            return field.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + field.Replace("\"", "\"\"") + "\"" : field;
        }
    }
}
