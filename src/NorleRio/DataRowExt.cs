using System.Data;

namespace NorleRio
{
    /// <summary>
    /// Fetches from a DataRow as SqlStmt fetches from its reader: a missing column gives null.
    /// </summary>
    public static class DataRowExt
    {
        public static object ofetch(this DataRow row, string field)
        {
            return row.Table.Columns.Contains(field) ? row[field] : null;
        }

        public static string fetch(this DataRow row, string field)
        {
            return myConvert.ToString(row.ofetch(field)).TrimEnd((char[])null);
        }

        public static System.DateTime dtfetch(this DataRow row, string field)
        {
            return myConvert.ToDateTime(row.ofetch(field));
        }
    }
}
