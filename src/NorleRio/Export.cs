using System.Data;
using System.IO;
using System;

namespace NorleRio
{
    public static class Export
    {
        /// <summary>
        /// The file name comes from a temp file name, for example "tmpA1B2.tmp" becomes
        /// "tmpA1B2.csv". Only the name is returned, not the folder.
        /// </summary>
        public static string ExportCSV(DataTable data, string aPath)
        {
            var tf = Path.GetTempFileName();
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
                            // Fields are joined with plain commas and are not quoted.
                            if (teller > 0) heading = heading + ",";
                            heading = heading + data.Columns[teller].ColumnName;
                        }
                        wr.WriteLine(heading);

                        foreach (DataRow r in data.Rows)
                        {
                            heading = string.Empty;
                            for (int teller = 0; teller < data.Columns.Count; teller++)
                            {
                                if (teller > 0) heading = heading + ",";
                                // Database nulls arrive as DBNull, whose ToString() is empty.
                                heading = heading + (r[teller] == null ? string.Empty : r[teller].ToString());
                            }
                            wr.WriteLine(heading);
                        }
                    }
                }
            }
            catch { }
            // Returned even if writing failed.
            return fn;
        }
    }
}
