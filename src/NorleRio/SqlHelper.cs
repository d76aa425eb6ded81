/*
 * Collects column names and values into parallel lists and renders them as the column and value
 * parts of INSERT, UPDATE and WHERE SQL text, adapting quoting, reserved words and date syntax to
 * the chosen database type. Each Add overload turns its input into SQL text plus a flag saying
 * whether that text needs apostrophes; unquoted text such as numbers, null, hex literals or server
 * functions is emitted as it stands. Column names are stored lowercased and, for SqlServer,
 * reserved words are bracketed, so lookups go through FindIndex. The Build methods read the lists
 * without clearing them, so an instance is reused only after Clear.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace NorleRio
{
    /// <summary>
    /// SqlHelper is used to aid in SQL formatting in a pseudo fluent API.
    ///     This class supports SQL, Oracle and ODBC formatting.
    /// </summary>
    public class SqlHelper
    {
		/// <summary>
		/// Constructor
		/// </summary>
		public SqlHelper() { }

		/// <summary>
		/// SqlHelper constructor
		/// </summary>
        /// <param name="typ">Type of database being used</param>
		public SqlHelper(dbType typ) { this.DataSource = typ; }
	
        /// <summary>
        /// Copies each field that stmt.rdrFields lists, fetching it with stmt.ofetch and routing it
        /// through the object overload of Add, so types map as there and nulls become unquoted
        /// null; DataSource stays at its default, SqlServer.
        /// </summary>
        public SqlHelper(SqlStmt stmt)
        {
            foreach (string s in stmt.rdrFields())
                Add(s, stmt.ofetch(s));
        }

		/// <summary>
		/// True once at least one column has been added.
		/// </summary>
		public bool AnyQuery() { return ColumnList.Count > 0; }
		public bool Empty() { return Empty(string.Empty); }
		/// <summary>
		/// Returns true when every stored value counts as empty: the text null in any case, zero
		/// for Int32 or Double, DateTime.MinValue, or otherwise empty text, "0" or the text given
		/// in empDate. The loop stops at the first non-empty value, and with no columns the result
		/// is true. Values added through Add are stored as strings and reach the default case, so
		/// "0.0" is not empty while "0" is.
		/// </summary>
		public bool Empty(string empDate)
		{
			bool Res = true;

			for (int i = 0; ((i < ColumnList.Count) && Res); i++)
			{
				if (ValueList[i].ToString().ToLower() != "null")
				{
					switch (Type.GetTypeCode(ValueList[i].GetType()))
					{
						case TypeCode.Int32 : Res = ((int)ValueList[i] == 0); break;
						case TypeCode.Double: Res = ((double)ValueList[i] == 0); break;
						case TypeCode.DateTime: Res = ((DateTime)ValueList[i] == DateTime.MinValue); break;
						default: Res = ((ValueList[i].ToString().Length == 0) || (ValueList[i].ToString() == "0") || (ValueList[i].ToString() == empDate)); break;
					}
                }
			}

			return (Res);
		}

		/// <summary>
		/// Lowercases and passes the name through CheckCols so it matches the stored form, e.g.
		/// "Order" is looked up as "[order]" under SqlServer; returns -1 when absent, and the first
		/// match when a column was added more than once.
		/// </summary>
		public int FindIndex(string colName) { return ColumnList.IndexOf(CheckCols(colName.ToLower())); }
		public string FindValue(string colName) 
		{ 
			int idx = this.FindIndex(colName); 

			// A missing column gives an empty string.
			return (idx==-1 ? "" : (string)ValueList[idx]);
		}

		public void Remove(string colName)
		{
			int idx = FindIndex(colName);
			// CompareList is only padded up to the highest index given to SetCompare, so it may be
			// shorter than the other lists and is trimmed only when it reaches idx.
			if (idx != -1) { ColumnList.RemoveAt(idx); ValueList.RemoveAt(idx); QuotedList.RemoveAt(idx); if (idx < CompareList.Count) CompareList.RemoveAt(idx); }
		}

		/// <summary>
		/// Appends a column unless it is already present, in which case the existing index is
		/// returned and the new value ignored; while inWhere is set the same column can be added
		/// again, so one column may appear in several conditions.
		/// </summary>
		public int Add(string colName, string value, bool quotes)
		{
			int ndx = FindIndex(colName);
			if ((ndx == -1) || this.inWhere)
			{
				string Value;
				if (value != null)
				{
                    Value = value.Trim();
					// Blank text becomes SQL null only when unquoted, while a quoted blank stays
					// an empty literal; a null value is stored as unquoted null whatever quotes
					// says.
					if ((Value.Length == 0) && (!quotes))
						Value = "null";
				}
				else
				{ Value = "null"; quotes = false; }
				ColumnList.Add(CheckCols(colName.ToLower()));
                // CheckVals may cut or clamp the value against the FieldList, LengthList and
                // DecimalDict limits for this column.
                ValueList.Add(CheckVals(Value, colName));
				QuotedList.Add(quotes);
				ndx = ColumnList.Count - 1;
			}
			return (ndx);
		}

		/// <summary>
		/// Replaces the value and quote flag of the first matching column under the same trimming
		/// and null rules as Add, or adds the column when it is missing.
		/// </summary>
		public int Change(string colName, string value, bool quotes)
		{
			int ndx = FindIndex(colName);
			if (ndx == -1) { ndx = Add(colName, value, quotes); }
			else
			{
				string Value;
				if (value != null) 
				{
                    Value = value.Trim();
					if ((Value.Length == 0) && (!quotes))
						Value = "null";
				}
				else
				{ Value = "null"; quotes = false; }
                ValueList[ndx] = CheckVals(Value, colName);
				QuotedList[ndx] = quotes;
			}
			return(ndx);
		}

		public int AddAmount(string colName, double value)
		{
			int ndx = FindIndex(colName);
			if (ndx == -1) { ndx=Add(colName, value); }
			else
			{
				// Adds to the stored value in place: stored null counts as 0, otherwise the text
				// is parsed with the invariant culture and the sum stored back as invariant text,
				// e.g. "2.5" plus 1 gives "3.5". The result does not pass through CheckVals.
				ValueList[ndx] = ((ValueList[ndx].ToString().ToLower() == "null" ? 0 : Convert.ToDouble(ValueList[ndx], CultureInfo.InvariantCulture))+value).ToString(CultureInfo.InvariantCulture);
			}
			return(ndx);
		}
		
		public int AddAmount(string colName, int value)
		{
			int ndx = FindIndex(colName);
			if (ndx == -1) {ndx=Add(colName, value);}
			else
			{
				// Whole-number form of the above, e.g. "7" plus 3 stores "10".
				ValueList[ndx] = ((ValueList[ndx].ToString().ToLower() == "null" ? 0 : Convert.ToInt32(ValueList[ndx]))+value).ToString();
			}
			return(ndx);
		}

		public int Change(string colName, string value) { return (Change(colName, value, true)); }
		public int Change(string colName, int i) { return (Change(colName, i.ToString(), false)); }

		/// <summary>
		/// Only SqlServer brackets reserved words; other database types keep the lowercased name.
		/// </summary>
		public string CheckCols(string colName) { 
			//Check to see if we are using SqlServer or not
			if (DataSource == dbType.SqlServer)
				colName = CheckSqlCols(colName); 
			return (colName);
		}

		/// <summary>
		/// Brackets a name that exactly matches one of the six listed words; the match is
		/// case-sensitive, so callers pass it lowercased, e.g. "order" becomes "[order]" while
		/// "orders" is returned unchanged.
		/// </summary>
		public static string CheckSqlCols(string colName)
		{
			string[] ReservedWords = new string[6];
			ReservedWords[0] = "order"; ReservedWords[1] = "desc"; ReservedWords[2] = "key"; ReservedWords[3] = "user";
			ReservedWords[4] = "type"; ReservedWords[5] = "option";


			string Res = colName;
			for (int idx = ReservedWords.GetLowerBound(0); idx <= ReservedWords.GetUpperBound(0); idx++)
			{
				if (colName == ReservedWords[idx])
					return ("[" + colName + "]");
			}
			return (Res);
		}

        void Log(string m)
        {
            // Messages are dropped when no MessLog has been assigned to mess.
            if (this.mess != null)
                this.mess.Flush(m);
        }
        /// <summary>
        /// Applies per-column limits; the text null is never changed. A column listed in FieldList
        /// is cut to its LengthList length, otherwise a column in DecimalDict is checked against
        /// its digit count.
        /// </summary>
        public string CheckVals(string v, string colName) 
		{
            string ret = v;
            // string fit into size if too long
            if (ret.ToLower() == "null")
                return ret;

            int  fieldndx = this.FieldList.IndexOf(colName.ToLower());
                        // length of fields
            if (fieldndx >= 0)
            {
                int slen = ret.Length;
                try
                {
                    // For a value wrapped in apostrophes the quotes are not counted, and the cut
                    // keeps the opening quote plus the allowed characters before adding a closing
                    // one: with length 3, "'abcdef'" becomes "'abc'", while unquoted "abcdef"
                    // becomes "abc".
                    if (ret.StartsWith("'") && ret.EndsWith("'"))
                    {
                        slen -= 2;
                        if (slen > this.LengthList[fieldndx])
                            ret = ret.Substring(0, this.LengthList[fieldndx] + 1) + "'";
                    }
                    else if (slen > this.LengthList[fieldndx])
                        ret = ret.Substring(0, this.LengthList[fieldndx]);
                }
                catch (Exception e)
                {
                    // A failed cut is logged and the value kept as it was.
                    Log("Exception! - CheckVals " + e.Message);
                }
            }
            else
            {
                int d = 0;
                if (this.DecimalDict.TryGetValue(colName.ToLower(), out d))
                {
                    v = v.Trim(); // remove leading spaces
                    // A digit count of -1 marks an integer column: text that Convert.ToInt32
                    // rejects is replaced with "0".
                    if (d == -1)
                    {
                        try
                        {
                            int x = Convert.ToInt32(v);
                        }
                        catch
                        {
                            ret = "0";
                        }
                    }
                    else
                    {

                        // check the integer size - 1e+15
                        int ei = v.IndexOf('E');
                        // Only an uppercase E followed by a plus sign is treated as an exponent;
                        // if its power exceeds the allowed digits the value becomes that many
                        // nines, e.g. with 5 digits "1.2E+07" becomes "99999". A power that fails
                        // to parse counts as 0.
                        if (ei >= 0)
                        {
                            string exp = v.Substring(ei + 1);
                            if ((exp.Length > 0) && (exp[0] == '+'))
                            {
                                int dig = 0;
                                try
                                {
                                    dig = Convert.ToInt32(exp.Substring(1));
                                }
                                catch { }
                                if (dig > d)
                                {
                                    ret = new string('9', d);
                                }
                            }
                        }
                        else
                        {
                            // Without an exponent every character before the decimal point counts,
                            // a sign included, so with 5 digits "123456.7" becomes "99999" while
                            // "-1234.5" is kept.
                            string intv = v;
                            int di = v.IndexOf('.');
                            if (di == -1) // no decimal point
                                di = intv.Length;
                            if (di > d)
                            {
                                // too big, use max
                                ret = new string('9', d);
                            }
                        }
                    }
                }
            }
			// Unless clamped, the text as passed in is returned, not the trimmed copy.
			return ret;
		}

		/// <summary>
		/// Resets all four lists and leaves WHERE mode, so Add again ignores columns already
		/// present.
		/// </summary>
		public void Clear() 
		{ 
			ColumnList.Clear(); 
			ValueList.Clear(); 
			this.QuotedList.Clear();
			this.CompareList.Clear();
			this.inWhere = false;
		}

		/// <summary>
		/// Clear(true) starts a build in which columns may repeat.
		/// </summary>
		public void Clear(bool where) { this.Clear(); this.inWhere = where; }
		/// <summary>
		/// Loads prepared lists as they are, with no lowercasing, CheckCols or CheckVals and no
		/// comparison operators; fields must hold strings and quotes booleans for the array casts
		/// to succeed, and the three lists must line up by index.
		/// </summary>
		public void Clear(ArrayList fields, ArrayList values, ArrayList quotes) 
		{
			Clear();
			this.ColumnList.AddRange((string[])fields.ToArray(typeof(string)));
			this.ValueList.AddRange((object[])values.ToArray(typeof(object)));
			this.QuotedList.AddRange((bool[])quotes.ToArray(typeof(bool)));
		}

		//These are auto quoted since they are strings
		public int Add(string colName, string value) { return (Add(colName, value, true)); }

		//These aren't quoted since they should be numbers or booleans
		public int Add(string colName, int i) { return (Add(colName, i.ToString(), false)); }
		/// <summary>
		/// The invariant culture keeps a point as the decimal separator, so 1.5 is written "1.5"
		/// under any culture.
		/// </summary>
		public int Add(string colName, double f) { return (Add(colName, f.ToString(CultureInfo.InvariantCulture), false)); }
        public int Add(string colName, Int64 i64) { return (Add(colName, i64.ToString(), false)); }

		// This is bit. It will convert a boolean to a 1 for true and a 0 for false
		public int Add(string colName, bool b) { if (b) return Add(colName, 1); else return Add(colName, 0); }

		/// <summary>
		/// Each AddnotEmtpy skips zero, null or empty text and DateTime.MinValue, returning -1
		/// instead of an index.
		/// </summary>
		public int AddnotEmtpy(string colName, double value) { int ndx=-1; if (value != 0) {ndx = Add(colName, value);} return (ndx);}
		public int AddnotEmtpy(string colName, int value) { int ndx=-1; if (value != 0) {ndx = Add(colName, value);} return (ndx);}
		public int AddnotEmtpy(string colName, string value) { int ndx=-1; if (value != null && value.Length != 0) {ndx = Add(colName, value);} return (ndx);}
		public int AddnotEmtpy(string colName, DateTime value) { int ndx=-1; if (value != DateTime.MinValue) {ndx = Add(colName, value);} return (ndx);}

		/// <summary>
		/// Each AddDiff adds the column only when stmt holds no data or the value differs from what
		/// the matching fetch returns for that column, and returns -1 otherwise.
		/// </summary>
		public int AddDiff(string colName, double value, SqlStmt stmt) { int ndx=-1; if (!stmt.hasData() || value != stmt.dfetch(colName)) { ndx = Add(colName, value); } return (ndx); }
		public int AddDiff(string colName, int value, SqlStmt stmt) { int ndx=-1; if (!stmt.hasData() || value != stmt.ifetch(colName)) { ndx = Add(colName, value); } return (ndx); }
		public int AddDiff(string colName, string value, SqlStmt stmt) { int ndx=-1; if (!stmt.hasData() || value != stmt.fetch(colName)) { ndx = Add(colName, value); } return (ndx); }
		public int AddDiff(string colName, DateTime value, SqlStmt stmt) { int ndx=-1; if (!stmt.hasData() || value != stmt.dtfetch(colName)) { ndx = Add(colName, value); } return (ndx); }
        /// <summary>
        /// A null row is treated as having no data, so the value is always added.
        /// </summary>
        public int AddDiff(string colName, DateTime value, DataRow row) { int ndx = -1; if (row == null || value != row.dtfetch(colName)) { ndx = Add(colName, value); } return (ndx); }

		/// <summary>
		/// Adds the database's own current-time expression unquoted, so the server supplies the
		/// time when the statement runs.
		/// </summary>
		public int AddNow(string colName) 
		{
			string str = "";
			switch (DataSource)
			{
				case dbType.SqlServer: str = "GETDATE()"; break;
				case dbType.Oracle: str="SYSDATE"; break;
				case dbType.Access: str="GETTIME()"; break;
				case dbType.DBF: str="DATETIME()"; break;
				case dbType.Firebird: str="current_timestamp"; break;
				default: str="NOW()"; break;
			}
			return (Add(colName, str , false));
		}

		/// <summary>
		/// DateTime.MinValue becomes unquoted null. Oracle gets a to_date call, DBF a {^yyyy-MM-dd}
		/// literal that drops the time of day, and other types a quoted "yyyy-MM-dd HH:mm:ss"
		/// string.
		/// </summary>
		public int Add(string colName, DateTime dt) 
		{ 
			if (dt == DateTime.MinValue)
				return Add(colName, "null", false);
			else
			{
				if (DataSource == dbType.Oracle)
					return Add(colName, dt.ToString("yyyy-MM-dd HH:mm:ss"), "YYYY-MM-DD HH24:MI:SS");
				else if (DataSource == dbType.DBF)
					return Add(colName, "{^"+dt.ToString("yyyy-MM-dd")+"}", false);
				else
					return Add(colName, dt.ToString("yyyy-MM-dd HH:mm:ss"));
			}
		}

        // this makes a string that should work in SQL Server (so long as format is SQL compatible)
		public int Add(string colName, string dt, string format) 
		{ 
			// For Oracle both parts are apostrophe-escaped into an unquoted
			// to_date('value','format') call; for other types format is not used and dt is added
			// as quoted text.
			if (DataSource == dbType.Oracle)
				return Add(colName, "to_date('"+FixUp(dt)+"','"+FixUp(format)+"')", false);
			else
				return Add(colName, dt);
		}

		/// <summary>
		/// Binary data becomes an unquoted hex literal, "0x" followed by the text from
		/// myConvert.ByteArrayToString; a null array, or an exception during conversion, gives
		/// unquoted null.
		/// </summary>
		public int Add(string colName, byte[] bt) 
		{ 
			string blb="null";

			try
			{
					if (bt != null)
						blb = "0x"+myConvert.ByteArrayToString(bt);
			}
			catch
			{
				blb = "null";
			}

			return Add(colName, blb, false);
		} 

		public int Add(string colName, List<short> sl) { return Add(colName, sl.ToArray()); }
		public int Add(string colName, short[] sa) 
		{
			// Each short takes two bytes, copied in the running machine's byte order, so three
			// shorts give a six-byte literal.
			var Res = new byte[sa.Length*sizeof(short)];
			Buffer.BlockCopy(sa, 0, Res, 0, Res.Length);
			return (Add(colName, Res)); 
		}
		public int Add(string colName, List<byte> bl) { return Add(colName, bl.ToArray()); }

		public int Add(string colName, HashSet<string> items, bool quotes) { return Add(colName, new ArrayList(items.ToArray()), quotes); }
		public int Add(string colName, HashSet<int> items) { return Add(colName, new ArrayList(items.ToArray()), false); }
		public int Add(string colName, List<int> items) { return Add(colName, new ArrayList(items), false); }
		public int Add(string colName, List<string> items, bool quotes) { return Add(colName, new ArrayList(items), quotes); }
		/// <summary>
		/// Stores the list object itself as the value, which BuildWhere expands into an IN list;
		/// unlike the string Add, a repeated column is ignored even in WHERE mode, and no CheckVals
		/// limits apply.
		/// </summary>
		public int Add(string colName, ArrayList items, bool quotes) 
		{
			int ndx = FindIndex(colName);
			if (ndx == -1)
			{
				this.ColumnList.Add(CheckCols(colName.ToLower()));

				this.ValueList.Add(items);
				this.QuotedList.Add(quotes);
				ndx = ColumnList.Count - 1;
			}
			return (ndx);
		}

		/// <summary>
		/// Sets the operator BuildWhere uses for the column at ndx, padding earlier entries with
		/// "="; the text is inserted without spaces, so a word operator needs its own, e.g. " like
		/// ". Calling this also switches on WHERE mode, and indexes past the end are ignored.
		/// </summary>
		public void SetCompare(int ndx, string Compare)
		{
			if (ndx < this.ColumnList.Count)
			{
				this.inWhere = true;
				while (this.CompareList.Count <= ndx)
					this.CompareList.Add("=");
				this.CompareList[ndx] = Compare;
			}
		}

		public int Add(string colName, ArrayList items) { return Add(colName, items, true); }

        public int SafeAdd(string colName, object o) { return Add(colName, o); }
		public int Add(string colName, object o) { return Add(colName, o, false); }
		/// <summary>
		/// Dispatches on the runtime type to the typed overloads; other value types, such as long
		/// or decimal, are added unquoted through ToString. Null, DBNull and unmatched reference
		/// types become unquoted null, or return -1 when NoNulls is set.
		/// </summary>
		public int Add(string colName, object o, bool NoNulls)
		{
			if ((o != null) && !(o is DBNull))
			{
				if (o is string) return Add(colName, (string)o);
				else if (o is DateTime) return Add(colName, (DateTime)o);
				else if (o is int) return Add(colName, (int)o);
				else if (o is double) return Add(colName, (double)o);
				else if (o is bool) return Add(colName, (bool)o);
				else if (o is byte[]) return Add(colName, (byte[])o);
				else if (o is List<byte>) return Add(colName, (List<byte>)o);
                else if (o is List<short>) return Add(colName, (List<short>)o);

                else if (o.GetType().IsValueType)
                {
                    try
                    {
                        //attempt to force cast by string conversion
                        return Add(colName, o.ToString(), false);
                    }
                    catch { }
                }
			}
			if (!NoNulls) return Add(colName, "null", false);
			else return (-1);
		}

		public int Add(string colName, DataRow dr, string dn) { return Add(colName, dr, dn, false); }
		/// <summary>
		/// When dr.ofetch returns null nothing is added and -1 is returned, even with NoNulls
		/// false.
		/// </summary>
		public int Add(string colName, DataRow dr, string dn, bool NoNulls)
		{
			int res = -1;
			object o = dr.ofetch(dn);
			if (o != null) { res = Add(colName, o, NoNulls); }
			return (res);
		} 

		/// <summary>
		/// Returns new lists, so changes to them do not reach this instance, though the elements
		/// are shared.
		/// </summary>
		public ArrayList GetValueList() { return (new ArrayList(ValueList.ToArray())); }
		public ArrayList GetQuoteList() { return (new ArrayList(QuotedList.ToArray())); }

		public void SetDataType(dbType typ) { this.DataSource = typ; }

		/// <summary>
		/// On Oracle the table name serves as the sequence name; otherwise SQL Server's
		/// IDENT_CURRENT is queried, which reports the last identity value made for the table in
		/// any session.
		/// </summary>
		public string LastAutoInc(string field, string tablename)
		{
			string res;

            if (DataSource == dbType.Oracle)
                res = string.Format("select {0}.currval as {1} from dual", tablename, field);
            else
                res = string.Format("SELECT IDENT_CURRENT('{0}') as {1}", tablename, field);
            return res;
		}

        /// <summary>
        /// One name serves as sequence and result column, e.g. "s" gives SELECT NEXT VALUE FOR s AS
        /// s.
        /// </summary>
        public static string NextSequence(string seqName)
        {
            return string.Format("SELECT NEXT VALUE FOR {0} AS {0}", seqName);
        }

        public static string CurrentSequence(string seqName)
        {
            // Reads the value from the sys.sequences catalog view, matching the name as a quoted
            // literal.
            return string.Format("SELECT current_value AS {0} FROM sys.sequences WHERE name = '{0}'", seqName);
        }

        /// <summary>
        /// Like LastAutoInc, but on Oracle the sequence name is the table name with _id_seq
        /// appended, e.g. table orders uses orders_id_seq.
        /// </summary>
        public string LastAutoIncId(string field, string tablename)
        {
            string res;

            if (DataSource == dbType.Oracle)
                res = string.Format("select {0}_id_seq.currval as {1} from dual", tablename, field);
            else
                res = string.Format("SELECT IDENT_CURRENT('{0}') as {1}", tablename, field);
            return res;
        }

        //For the time being Microsoft Access won't accept timestamps as strings
        //So we place everything withing the {ts 'YYYY-MM-DD hh:mm:ss'} notation as defined by ODBC standard.
        public static string timeStamp(DateTime date) { return timeStamp(date, false); }
        /// <summary>
        /// Wraps the time in the ODBC {ts '...'} escape, adding milliseconds as .fff when incMs is
        /// set.
        /// </summary>
        public static string timeStamp(System.DateTime date, bool incMs)
        {
            return "{ts '" + date.ToString("yyyy-MM-dd HH:mm:ss" + (incMs ? ".fff" : "")) + "'}";
        }
        /// <summary>
        /// Only Oracle gets a to_date call; every other type gets the ODBC form without
        /// milliseconds.
        /// </summary>
        public static string timeStamp(System.DateTime date, dbType dbtype)
        {
            if (dbtype == dbType.Oracle)
                return string.Format("to_date('{0}', 'YYYY-MM-DD HH24:MI:SS')", date.ToString("yyyy-MM-dd HH:mm:ss"));
            else
                return timeStamp(date);
        }

        /// <summary>
        /// Only for SqlServer, each CRLF pair is replaced by closing the literal, concatenating
        /// char(13)+char(10) and reopening it, so the result is valid only inside a quoted literal:
        /// 'a&lt;CRLF&gt;b' becomes 'a'+char(13)+char(10)+'b'.
        /// </summary>
        public string FixCRLF(string Value) 
		{ 
			if (DataSource == dbType.SqlServer)
				Value = Value.Replace("\r\n", "'+char(13)+char(10)+'");
			return (Value);
		}

		/// <summary>
		/// Doubles apostrophes for use inside a quoted literal, e.g. O'Neil becomes O''Neil.
		/// </summary>
		public static string FixUp(string Value) { return (Value.Replace("'", "''")); }

        public string FixUpEx(string Value) 
		{ 
			// Apostrophes are doubled before the CRLF rewrite so the quotes that rewrite inserts
			// are not escaped.
			Value = Value.Replace("'", "''"); 
			if (DataSource == dbType.SqlServer) Value = Value.Replace("\r\n", "'+char(13)+char(10)+'");
			return (Value);
		}

		//This will allow field names with spaces to be referenced in queries
		//Test to see if a Field has a space and it is in ms-sql so we can add []'s
		//as neccessary.
		private string FieldFixUp(string Field) 
		{ 
			// Names containing a space are bracketed for every database type, not only SqlServer.
			if (Field.IndexOf(' ') >= 0) Field = "[" + Field + "]"; 
			return (Field);
		}

		//FixUp any strings in the DataInput Array and then Place them 
		//In a proper SQL String
        //If doing an insert my be easier to call buildCmd
		public string BuildCmd(string table, string suffix)
		{
            return BuildCmd(table, false, string.Empty, suffix, false);
		}

        public string BuildCmd(string table, bool insert, string suffix)
        {
            return BuildCmd(table, insert, string.Empty, suffix, false);
        }

        public string BuildCmd(string table, bool insert, string suffix, bool rowLock)
        {
            return BuildCmd(table, insert, string.Empty, suffix, rowLock);
        }

        /// <summary>
        /// With insert set, a non-empty output names a column returned by an OUTPUT inserted clause
        /// placed before VALUES; otherwise an UPDATE is built, optionally with a rowlock hint. The
        /// insert suffix follows the closing parenthesis with no space, while the update suffix
        /// gets a leading space.
        /// </summary>
        public string BuildCmd(string table, bool insert, string output, string suffix, bool rowLock)
        {
            if (insert)
            {
                string mid = "VALUES";
                if (output != string.Empty)
                    mid = "output inserted." + output + " " + mid;
                return BuildInsert("INSERT INTO " + table, mid, suffix);
            }
            return BuildUpdate("UPDATE " + table + (rowLock?" with (rowlock)":""), suffix);
        }

        /// <summary>
        /// Routes through the four-argument overload with an empty suffix and no row lock.
        /// </summary>
        public string BuildCmd(string table, bool insert)
        {
            return BuildCmd(table, insert, "", false);
        }

        /// <summary>
        /// Writes col=value pairs after prefix. Quoted or empty values are escaped with FixUpEx and
        /// wrapped in apostrophes, others such as numbers, null or server functions are written as
        /// stored, e.g. a quoted "x" and an unquoted "5" give "UPDATE t SET a='x',b=5".
        /// </summary>
        public string BuildUpdate(string prefix, string suffix)
		{
            System.Text.StringBuilder res = new System.Text.StringBuilder(prefix + " SET ");

			for (int ndx = 0; ndx < ColumnList.Count; ndx++)
			{
				if (ndx != 0) res.Append(",");
                res.Append(FieldFixUp(ColumnList[ndx]) + "=");

                string sv = ValueList[ndx].ToString();
				if (QuotedList[ndx] || sv.Length == 0)
					res.Append("'" + this.FixUpEx(sv) + "'");
				else
					res.Append(sv);
			}
			//if an update must call clear manually to clear all lists
			if (suffix.Length > 0)  res.Append(" " + suffix);
			return res.ToString();
		}

		public string BuildUpdate(string prefix) { return BuildUpdate(prefix, ""); }

        /// <summary>
        /// Writes the column names, then the values in list order with the same quoting as
        /// BuildUpdate, e.g. "INSERT INTO t (a,b) VALUES ('x',5)".
        /// </summary>
        public string BuildInsert(string prefix, string mid, string suffix)
		{
            System.Text.StringBuilder res = new System.Text.StringBuilder(prefix + " (");

			for (int ndx = 0; ndx < ColumnList.Count; ndx++)
			{
				if (ndx != 0) res.Append(",");
				res.Append(FieldFixUp(ColumnList[ndx]));
			}
			
			res.Append(") "+mid+" (");
			for (int ndx = 0; ndx < ValueList.Count; ndx++)
			{
				if (ndx != 0) res.Append(",");
				string Value = (string)ValueList[ndx];
				if (QuotedList[ndx] || Value.Length == 0)
					res.Append("'" + this.FixUpEx(Value) + "'");
				else
					res.Append(Value);
			}
			//if an insert must call clear manually to clear all lists
			return res.Append(")" + suffix).ToString();
		}

		public string BuildInsert(string prefix, string mid)  { return BuildInsert(prefix, mid, ""); }
		public string BuildInsert(string prefix) { return BuildInsert(prefix, "VALUES", ""); }

		/// <summary>
		/// Joins conditions with and. A list value becomes col in (...), each int written as digits
		/// and each string quoted when the column's flag is set or it is empty. Other values use
		/// their CompareList operator or "="; an "=" with unquoted null turns into " is ", so
		/// prefix WHERE with a quoted "x" and a null gives "WHERE a='x' and b is null".
		/// </summary>
		public string BuildWhere(string prefix, string suffix) 
		{
            System.Text.StringBuilder res = new System.Text.StringBuilder("");
			string cnj, cmp, val;

			if (prefix.Length > 0) res.Append(prefix + " ");
			for (int ndx = 0; ndx < ColumnList.Count; ndx++)
			{
				if (ndx != 0) 
				{ cnj="and"; res.Append(" " + cnj + " "); }
				if (ValueList[ndx] is ArrayList)
				{
					ArrayList vals = (ArrayList) ValueList[ndx];
					string valsqt = "";
					for (int idx = 0; idx < vals.Count; idx++)
					{
						if (vals[idx] is int)
							val = ((int)vals[idx]).ToString();
						else
							val = (string)vals[idx]; 
						if (QuotedList[ndx] || val.Length == 0)
							val = "'" + this.FixUpEx(val) + "'";
						if (idx > 0)
							valsqt += ",";
						valsqt += val;
					}
                    res.Append(FieldFixUp(ColumnList[ndx]) + " in (" + valsqt + ")");
				}
				else
				{
					if (ndx < this.CompareList.Count)
						cmp = this.CompareList[ndx];
					else
						cmp = "=";
					val = (string)ValueList[ndx]; 
					if ((cmp == "=") && (val.ToLower() == "null") && (!QuotedList[ndx]))
						cmp = " is ";
                    res.Append(FieldFixUp(ColumnList[ndx]) + cmp);
					if (QuotedList[ndx] || val.Length == 0)
						res.Append("'" + this.FixUpEx(val) + "'");
					else
						res.Append(val);
                }
			}
			if (suffix.Length > 0)  res.Append(" " + suffix);
			return (res.ToString());
		}

		public string BuildWhere()  { return BuildWhere("", ""); }
		public string BuildWhere(string prefix)  { return BuildWhere(prefix, ""); }

        /// <summary>
        /// Sums the stored value lengths plus two for each value that will be wrapped in
        /// apostrophes; growth from FixUpEx escaping is not counted.
        /// </summary>
        public int DataSize()
        {
            int res = 0;
            for (int ndx = 0; ndx < ValueList.Count; ndx++)
            {
                int l = ((string)this.ValueList[ndx]).Length;
                if (this.QuotedList[ndx] || l == 0)
                    l += 2;
                res += l;
            }
            return (res);
        }

		/// <summary>
		/// Lists just the values, separated by ", " and quoted as in BuildInsert.
		/// </summary>
		public string BuildValues() 
		{ 
			string vals = "";
			for (int ndx = 0; ndx < ValueList.Count; ndx++)
			{
				if (ndx != 0) vals += ", ";
				string Value = (string)ValueList[ndx];
				if (QuotedList[ndx] || Value.Length == 0)
					vals += "'" + this.FixUpEx(Value) + "'";
				else
					vals += Value;
			}
			return(vals);
		}

		/// <summary>
		/// Returns the names of columns that qcmp lacks or holds with different text; with a null
		/// qcmp every column is returned.
		/// </summary>
		public string[] Compare(SqlHelper qcmp)
		{
			List<string> ary = new List<string>();

			for (int i=0; i < ColumnList.Count; i++)
			{
				bool differ = true;
				if (qcmp != null)
				{
					int ndx = qcmp.FindIndex(ColumnList[i]);
					if (ndx >= 0)
						differ = (string)qcmp.ValueList[ndx] != (string)ValueList[i];
				}
				if (differ)
					ary.Add(ColumnList[i]);
			}
			return(ary.ToArray());
		}

        public enum dbType
        {
            SqlServer,
            Oracle,
            Access,
            DBF,
            Firebird
        }

        /// <summary>
        /// Left at its default, SqlServer, unless set through the constructor or SetDataType.
        /// </summary>
        private dbType DataSource;
        public MessLog mess; //for logging

        /// <summary>
        /// ColumnList, ValueList and QuotedList line up by index; values are text except the list
        /// values used for IN tests.
        /// </summary>
        private List<string> ColumnList = new List<string>();
        private List<object> ValueList = new List<object>();
        private List<bool> QuotedList = new List<bool>();
        /// <summary>
        /// Operators by column index; when shorter than ColumnList, missing entries mean "=".
        /// </summary>
        private List<string> CompareList = new List<string>();
        /// <summary>
        /// When set, the string Add accepts a column that is already present.
        /// </summary>
        private bool inWhere;
        // validation
        private List<string> FieldList = new List<string>();  // names
        /// <summary>
        /// Maximum text length for the column at the same index in FieldList.
        /// </summary>
        private List<int> LengthList = new List<int>();      // text lengths
        /// <summary>
        /// Maps a lowercased column name to its allowed digits before the decimal point, or -1 for
        /// an integer check.
        /// </summary>
        private Dictionary<string, int> DecimalDict = new Dictionary<string, int>(); // decimal types wth digits
    }
}
