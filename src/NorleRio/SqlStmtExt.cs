namespace NorleRio
{
    public static class SqlStmtExt
    {
        /// <summary>
        /// Using the stmt you make a param value and and update/query/insert command string to specify it.
		/// The parameterized string makes a stronger polymorphic statement and is more efficient.
        /// </summary>
        public static int Add(this SqlStmt stmt, SqlHelper query, string colName, string bindName, object value)
        {
            stmt.Add(bindName, value);
            return query.Add(colName, bindName, false);
        }

        /// <summary>
        /// Number column and binding parameter the same, so that param tokens are the same even when 2 binding strings are used in a query.
        /// The parameterized string makes a stronger polymorphic statement and is more efficient.
        /// </summary>
        public static int Add(this SqlStmt stmt, SqlHelper query, string colName, object value)
        {
            // The column "qty" binds as "@qty", so the same column always yields the same token.
            return Add(stmt, query, colName, "@" + colName, value);
        }

        /// <summary>
        /// Get timestamp field just in SQL format.
        /// </summary>
        public static string tsfetch(this SqlStmt stmt, string fieldName)
        {
            return SqlHelper.timeStamp(stmt.dtfetch(fieldName));
        }
    }
}
