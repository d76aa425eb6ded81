using System;

namespace NorleRio
{
	/// <summary>
	/// Builds SQL Server style DDL text. A table name containing a dot is taken as already
	/// qualified and used as is. Any other name is wrapped in brackets.
	/// </summary>
	public static class SqlCommands
    {
        /// <summary>
        /// This returns a SQL compatible CREATE INDEX statement.
        /// </summary>
        /// <param name="name">Name of the index</param>
        /// <param name="table">Table to add the Index to</param>
        /// <param name="fields">Index Fields</param>
        public static string CreateIndex(string name, string table, string fields)
        {
            string Res = "CREATE INDEX [" + name + "] ON ";

            // "dbo.Orders" stays as written so each part keeps its own quoting, while "Orders"
            // becomes "[Orders]".
            if (table.Contains("."))
                Res += table;
            else
                Res += "[" + table + "]";

            // fields goes in verbatim, so it must already carry its own commas and brackets, e.g.
            // "[a],[b]".
            return Res + " (" + fields + ")";
        }

        /// <summary>
        /// This returns a SQL compatible DROP INDEX statement.
        /// </summary>
        /// <param name="name">Name of the index to drop</param>
        /// <param name="table">Name of the table the index is attached to</param>
        public static string DropIndex(string name, string table)
        {
            string Res = "DROP INDEX ";

            if (table.Contains("."))
                Res += table;
            else
                Res += "[" + table + "]";

            // The index name follows the table, e.g. "DROP INDEX [T].[IX]".
            return Res + ".[" + name + "]";
        }

		/// <summary>
		/// Alter true gives ALTER COLUMN on an existing column, false gives ADD. colDesc is
		/// appended verbatim after the bracketed column name.
		/// </summary>
		private static string ModifyColumn(string table, string column, string colDesc, bool Alter)
		{
            string Res = "ALTER TABLE ";

            if (table.Contains("."))
                Res += table;
            else
                Res += "[" + table + "]";

            if (Alter)
                Res += " ALTER COLUMN ";
            else
                Res += " ADD ";

			return Res + "[" + column + "] " + colDesc;
		}

        /// <summary>
        /// This returns a string to attach a column to the specified table with the specified characteristics.
        /// </summary>
        /// <param name="table">Table attach column to</param>
        /// <param name="column">Name of column to attach</param>
        /// <param name="colDesc">Column characteristics</param>
        public static string AddColumn(string table, string column, string colDesc)
        {
			return ModifyColumn(table, column, colDesc, false);
        }

		public static string AlterColumn(string table, string column, string colDesc)
		{
			return ModifyColumn(table, column, colDesc, true);
		}
 
        /// <summary>
        /// Returns a query for the maximum autoincrement ID already in use in the specified table.
        /// </summary>
        /// <param name="table">Table to search</param>
        /// <param name="IDColumn">AutoInc name</param>
        public static string GetMaxID(string table, string IDColumn)
        {
            string Res =  "SELECT MAX([" + IDColumn + "]) AS last FROM ";
            if (table.Contains("."))
                Res += table;
            else
                Res += "[" + table + "]";
            return (Res);
        }

        /// <summary>
        /// SQL Server allows IDENTITY_INSERT ON for only one table per session at a time, so turn
        /// it OFF before switching tables.
        /// </summary>
        public static string SetIdentityInsert(string table, bool on)
        {
            string Res = "SET IDENTITY_INSERT ";
            if (table.Contains("."))
                Res += table;
            else
                Res += "[" + table + "]";
            if (on)
                Res += " ON";
            else
                Res += " OFF";
            return Res;
        }
    }
}
