/*
 * Wraps HTTP calls to three configured endpoints: the one at cityWorksURL, the one at JalrarelURL
 * (sent with an Authorization header built from JalrarelAuth) and the one at cityWorksWOLinkURL.
 * Each request URL joins a base from Settings with a relative method string, after FixUri makes
 * sure the base ends in a slash. Token logs in through PerformCWGet and caches the token and its
 * expiry in static fields shared by all callers. BuildJSON and SimpleJSON build request bodies by
 * hand. Failures are logged to the static messLog and returned as null, default values or negative
 * statuses instead of exceptions, so messLog must be assigned before Token or any request method
 * runs.
 */
using CityWorksAPI.Models;
using CityWorksService.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CityWorksService
{
    class WebService
    {
        private const string YYYYMMDD = "yyyy-MM-dd";
        private const string HHMMSS = "HH:mm:ss";
        public static NorleRio.MessLog messLog;      // set in init event for service
        /// <summary>
        /// Cached login state: MinValue and an empty token mean no login has succeeded yet, which
        /// makes the first read of Token authenticate.
        /// </summary>
        private static DateTime cityWorksExpires = DateTime.MinValue;
        private static string cityWorksToken = string.Empty;
        public static string Token
        {
            get
            {
                // Hours left before the cached token expires. This is negative once it has
                // expired, and very large and negative while cityWorksExpires is still MinValue.
                double CWLife = cityWorksExpires.Subtract(DateTime.UtcNow).TotalHours;
                // Refresh when there is no token or fewer than 12 hours remain. For example, a
                // token expiring in 10 hours is replaced now, while one expiring in 20 hours is
                // reused.
                if ((cityWorksToken == String.Empty) || (CWLife < 12d))
                {
                    messLog.Flush ("Token Hours {0}", (int)CWLife);
                    try
                    {
                        // 86,400,000 ms is 24 hours. Only the newer login object carries it, and
                        // it also sets the locally computed expiry below.
                        long expireDur = 86400000;      // per day, in msec
                        string jsonLogin;

                        // NewCityWorks picks the login object's shape, the URL prefix below and
                        // how the expiry is learned.
                        if (Settings.Default.NewCityWorks)
                        {
                            jsonLogin = JsonConvert.SerializeObject(new AuthenticationNew
                            {
                                LoginName = Settings.Default.cityWorksUser,
                                Password = Settings.Default.cityWorksPassword,
                                Expires = expireDur
                            }, Formatting.None);
                        }
                        else
                        {
                            jsonLogin = JsonConvert.SerializeObject(new Authentication
                            {
                                LoginName = Settings.Default.cityWorksUser,
                                Password = Settings.Default.cityWorksPassword
                            }, Formatting.None);
                        }
                        messLog.Flush ("Token login {0}", Settings.Default.cityWorksUser);

                        // The newer API puts Authenticate under "General/"; the login JSON is
                        // escaped into the query string.
                        APIResponse resp = PerformCWGet(string.Format("{1}Authentication/Authenticate?data={0}", Uri.EscapeDataString(jsonLogin), Settings.Default.NewCityWorks ? "General/" : string.Empty));
                        // Status 0 means success. Any other status leaves the previous token and
                        // expiry in place, so the next read of Token tries again.
                        if (resp.Status == 0)
                        {
                            AuthToken ret = resp.Value.ToObject<AuthToken>();
                            cityWorksToken = ret.Token;
                            if (Settings.Default.NewCityWorks)
                            {
                                // The expiry is computed locally from the requested duration
                                // rather than taken from the response.
                                cityWorksExpires = DateTime.UtcNow.AddMilliseconds(expireDur);
                            }
                            else
                            {
                                // The server-supplied Expires is used as is and later compared
                                // against DateTime.UtcNow.
                                cityWorksExpires = ret.Expires;
                            }
                        }
                        else
                        {
                            messLog.Flush ("Token err status: {0} Mess: {1}", resp.Status, resp.Message);
                        }
                    }
                    catch (Exception ex)
                    {
                        messLog.Flush ("Token Excp: {0}", ex.Message);
                    }
                }
                // After a failed login this is the previous token, possibly empty; callers get no
                // other sign of the failure.
                return cityWorksToken;
            }
        }

        public static string FixUri(string uri)
        {
            // TrimEnd with an empty array removes trailing whitespace only.
            string rc = uri.TrimEnd(new char[] { });
            if (!rc.EndsWith("/"))
            {
                rc += "/";
            }
            return rc;
        }
		
		/// <summary>
		/// Builds a one-field object with single quotes around the name and, through
		/// JsonConvert.ToString with a quote character, around the escaped value; for example,
		/// fieldName id and value 42 give {'id':'42'}.
		/// </summary>
		public static string SimpleJSON (string fieldName, string value)
		{
			return "{'" + fieldName + "':" + JsonConvert.ToString(value, '\'') + "}";
		}
		
		// types supported: string, int, double, long, DateTime
		public static string BuildJSON (NameValue[] list)
		{
			// Pairs are written without braces, and the opening brace is inserted at the end. A
			// non-empty builder therefore means a comma is needed before the next pair.
			StringBuilder ret = new StringBuilder();
			
			foreach (NameValue one in list)
			{
				if (ret.Length > 0)
				{
					ret.Append (",");
				}
				ret.Append ("\"");
				// Names are written unescaped, so they must not contain quotes or backslashes.
				ret.Append (one.Name);
				ret.Append ("\"");
				ret.Append (":");
				
				if (one.Value is string)
				{
					// JsonConvert.ToString adds the surrounding double quotes and escapes the
					// content.
					ret.Append (JsonConvert.ToString((string)one.Value)); 
				}
				else if (one.Value is int)
				{
					ret.Append ((int)one.Value);
				}
				else if (one.Value is double)
				{
					// Invariant culture keeps a dot as the decimal separator whatever the
					// service's locale, so 1.5 is written as 1.5 and not 1,5.
					ret.Append (((double)one.Value).ToString(CultureInfo.InvariantCulture));
				}
				else if (one.Value is long)
				{
					ret.Append ((long)one.Value);
				}
				else if (one.Value is DateTime)
				{
					// Written as yyyy-MM-ddTHH:mm:ss with no time-zone offset or fractional
					// seconds; the DateTime's Kind is ignored.
					ret.Append(string.Format ("\"{0}T{1}\"", ((DateTime)one.Value).ToString(YYYYMMDD), ((DateTime)one.Value).ToString (HHMMSS)));
				}
				else
				{
					// Unsupported types only produce a log entry here.
					messLog.Flush ("BuildJSON() unknown type: {0}", one.Value.GetType().ToString());
				}
			}
			
			ret.Insert (0, "{");
			ret.Append ("}");
			
			return ret.ToString();
		}
		
		// types supported: string, int, double, long, decimal, DateTime
		public static string BuildJSON (List<NameValue> list)
		{
			// Produces the same output as the array overload and also supports decimal; a value of
			// an unsupported type is skipped without a log entry.
			StringBuilder ret = new StringBuilder();
			
			foreach (NameValue one in list)
			{
				if (ret.Length > 0)
				{
					ret.Append (",");
				}
				ret.Append ("\"");
				ret.Append (one.Name);
				ret.Append ("\"");
				ret.Append (":");
				
				if (one.Value is string)
				{
					ret.Append (JsonConvert.ToString((string)one.Value)); 
				}
				else if (one.Value is int)
				{
					ret.Append ((int)one.Value);
				}
				else if (one.Value is double)
				{
					ret.Append (((double)one.Value).ToString(CultureInfo.InvariantCulture));
				}
				else if (one.Value is long)
				{
					ret.Append ((long)one.Value);
				}
				else if (one.Value is decimal)
				{
					ret.Append (((decimal)one.Value).ToString(CultureInfo.InvariantCulture));
				}
				else if (one.Value is DateTime)
				{
					ret.Append(string.Format ("\"{0}T{1}\"", ((DateTime)one.Value).ToString(YYYYMMDD), ((DateTime)one.Value).ToString (HHMMSS)));
				}
			}
			
			ret.Insert (0, "{");
			ret.Append ("}");
			
			return ret.ToString();
		}		
		

        /// <summary>
        /// Reads the whole body and deserializes it to T. Any failure, such as a network error, an
        /// HTTP error status that makes GetResponse throw or malformed JSON, is logged and yields
        /// default(T), which is null for reference types.
        /// </summary>
        private static T getResponse<T>(HttpWebRequest request)
        {
            try
            {
                // Get the response
                using (HttpWebResponse httpResponse = (HttpWebResponse)request.GetResponse())
                {
                    // Get the response stream 
                    using (Stream response = httpResponse.GetResponseStream())
                    {
                        return JsonConvert.DeserializeObject<T>(new StreamReader(response).ReadToEnd());
                    }
                }
            }
            catch (Exception ex)
            {
                messLog.Flush ("getResponse excp: {0}", ex.Message);
            }
            return default (T);
        }

        /// <summary>
        /// The timeout of 500,000 ms is about 8.3 minutes. With addAuth set, the JalrarelAuth
        /// setting is URI-escaped and sent as the Authorization header value.
        /// </summary>
        private static HttpWebRequest MakeServiceRequest(string url, string requestString, bool addAuth)
        {
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(new Uri(new Uri (FixUri(url)), requestString));
            request.Timeout = 500000;
            request.Method = "Get";
            if (addAuth)
            {
                request.Headers.Add("Authorization", Uri.EscapeDataString(Settings.Default.JalrarelAuth));
            }
            return request;
        }

        /// <summary>
        /// Sends a GET to JalrarelURL with the Authorization header.
        /// </summary>
        public static T PerformOBRAZOGet<T>(string method)
        {
            return getResponse<T>(MakeServiceRequest (Settings.Default.JalrarelURL, method, true));
        }

        /// <summary>
        /// Sends a GET to cityWorksURL without an Authorization header and deserializes the body
        /// straight to T, unlike the APIResponse overload below.
        /// </summary>
        public static T PerformCWGet<T>(string method)
        {
            return getResponse<T>(MakeServiceRequest (Settings.Default.cityWorksURL, method, false));
        }

        /// <summary>
        /// ContentLength has to be set before GetRequestStream is opened. If an exception occurs
        /// after the request object exists, that request is still returned; null comes back only
        /// when MakeServiceRequest itself failed.
        /// </summary>
        private static HttpWebRequest postRequest(string url, string requestString, string post, bool addAuth)
        {
            HttpWebRequest request = null;
            try
            {
                request = MakeServiceRequest(url, requestString, addAuth);
                request.KeepAlive = true;
                request.Method = "Post";

                byte[] byteData = Encoding.UTF8.GetBytes(post);
                request.ContentLength = byteData.Length;
                request.ContentType = "text/json";
                using (Stream postStream = request.GetRequestStream())
                {
                    postStream.Write(byteData, 0, byteData.Length);
                }
            }
            catch (Exception ex)
            {
                messLog.Flush ("postRequest - reqURI: {0} Excp: {1}", requestString, ex.Message);
            }

            return request;
        }

        public static T JsonPostOBRAZO<T>(string webFunc, string post)
        {
            HttpWebRequest request = postRequest(Settings.Default.JalrarelURL, webFunc, post, true);
            // This check catches only the case where postRequest produced no request at all.
            if (request != null)
            {
                return getResponse<T>(request);
            }
            return default(T);
        }

        public static APIResponse PerformCWGet(string method)
        {
            return PerformCWGet(method, false);
        }
        
		/// <summary>
		/// Status stays -1 until a response is parsed and becomes -2 on any exception, including a
		/// body without Status or Message; otherwise it holds the service's own value. Value is
		/// filled only when Status is 0.
		/// </summary>
		public static APIResponse PerformCWGet(string method, bool logResult)
        {
            APIResponse Ret = new APIResponse();
            Ret.Status = -1;
            Ret.Message = string.Empty;
            try
            {
                Uri theUri = new Uri(new Uri(FixUri(Settings.Default.cityWorksURL)), method);
                // GetLeftPart(UriPartial.Path) drops the query string, so the data parameter,
                // which for Token carries the login JSON, is not written to the log.
                messLog.Flush ("URI: {0}", theUri.GetLeftPart(UriPartial.Path));

                WebResponse response = ((HttpWebRequest)HttpWebRequest.Create(theUri)).GetResponse();
                using (response)
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        string jsonString = new StreamReader(stream).ReadToEnd();
                        if (logResult)
                        {
                            messLog.Flush ("jsonString: {0}", jsonString);
                            // When logResult is set, the raw body is also appended to json.txt in
                            // the process's current directory.
                            using (StreamWriter sw = new StreamWriter ("json.txt", true))
                            {
                                sw.WriteLine (jsonString);
                            }
                        }

                        JObject j = JObject.Parse(jsonString);
                        Ret.Status = (int)j["Status"].ToObject<int>();
                        Ret.Message = j["Message"].ToObject<string>();
                        if (Ret.Status == 0)
                        {
                            Ret.Value = (JToken)j["Value"];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                messLog.Flush ("PerformCWGet() Excp: {0}", ex.Message);
                Ret.Status = -2;
                Ret.Message = ex.Message;
            }
            return Ret;
        }

        /// <summary>
        /// Returns the raw response body from cityWorksWOLinkURL as text, or null if the request or
        /// the read fails.
        /// </summary>
        public static string PerformWOLinkToSRGet(string method)
        {
            string code = null;
            try
            {
                WebResponse response = MakeServiceRequest(Settings.Default.cityWorksWOLinkURL, method, false).GetResponse();
                using (response)
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        code = new StreamReader(stream).ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                messLog.Flush ("PerformWOLinkToSRGet() Excp: {0}", ex.Message);
            }
            return code;
            
        }
    }
}
