/*
 * Keeps service requests, comments, locations, attachments, images, work orders and closures in
 * step between the AMS endpoints (or direct SQL when NewCityWorks is off) and the OBRAZO
 * endpoints, driven by repeated DoWork calls. Each DoWork call advances six interval counters and
 * runs whichever task groups are due. CheckForServiceRequests builds and refreshes statusData, the
 * in-memory list of tracked requests that the comment, location, attachment and change checks read
 * and update; those checks skip their work while it is null. userDict is filled only by
 * RetrieveYardUsers and read by GetSubmitTo, and either RetrieveYardUsers or DoWork must set the
 * logger before any check runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CityWorksAPI.Models;
using Newtonsoft.Json;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Text.RegularExpressions;
using System.Collections.Specialized;
using System.Net;

using NorleRio;

namespace CityWorksService
{
    class WorkProc
    {
        /// <summary>
        /// Logger used by every method; it stays null until RetrieveYardUsers or DoWork assigns it,
        /// and both also hand it to WebService.
        /// </summary>
        MessLog messLog = null;
        /// <summary>
        /// Form layout loaded once when the object is built, from formsLayout.pjson in the
        /// application directory; CheckForServiceRequests takes the problem ids of forms with a
        /// positive displayOrder from it.
        /// </summary>
        DataAPI.Models.customForms.aForm aform = DataAPI.Models.customForms.GetJsonLayoutFile(Path.Combine(MessLog.ApplicationPath(), "formsLayout.pjson"));
        /// <summary>
        /// Object-store client built from the key, secret and URL settings; CheckForAttachments
        /// uses it to upload attachment copies and to get their URLs.
        /// </summary>
        myObjectStore objStore = new myObjectStore(Properties.Settings.Default.amzAccessKey, Properties.Settings.Default.amzSecretKey, Properties.Settings.Default.amzUrl);
        /// <summary>
        /// Per-task counters that DoWork raises by 5 on every call and resets to 0 when they reach
        /// their configured interval.
        /// </summary>
        private int IMTimer = 0, SRTimer = 0, CDTimer = 0, WOTimer = 0, CMTimer = 0, CLTimer = 0;
        /// <summary>
        /// Cache of tracked requests holding the last known comment text, location, attachment ids
        /// and Active flag on the OBRAZO side; null until CheckForServiceRequests first loads
        /// api/SRList, and every check that reads it skips its work until then.
        /// </summary>
        List<StatusData> statusData = null;
        /// <summary>
        /// District code to employee sid, filled by RetrieveYardUsers; GetSubmitTo reads it, so
        /// RetrieveYardUsers must have run before a deficiency with a district is processed.
        /// </summary>
        Dictionary<string, int> userDict = null;

        /// <summary>
        /// District codes used as userDict keys and as switch cases in GetWOTemplateId and
        /// GetWOCategory; they are compared against the District strings received from OBRAZO.
        /// </summary>
        public const string CE = "CE";
        public const string NO = "NO";
        public const string SW = "SW";
        public const string SE = "SE";

        /// <summary>
        /// WOType value compared against wr.WOType; when equal, FindPatrolWorkOrder and
        /// CheckForWORequests use template 1944 instead of 1945, and GetWOTemplateId picks the
        /// first id of each district's pair.
        /// </summary>
        private const int LONE_ROCK = 1;

        /// <summary>
        /// Posts one batch of changed comment strings to api/SRComment and returns false on a
        /// non-OK status. Only after success is each request's cached Comment updated, so a failed
        /// batch is detected as changed again on the next CheckCommentChange pass.
        /// </summary>
        private bool SendCommentList(List<CommentData> commentList)
        {
            bool rv = true;

            messLog.Flush("SendCommentList() sending {0} comments", commentList.Count);
            string jsonValues = JsonConvert.SerializeObject(commentList.ToArray());
            SRResponse apir = (SRResponse)WebService.JsonPostOBRAZO<SRResponse>("api/SRComment", jsonValues);
            if (apir.Status != APIResponse.ResponseOK)
            {
                messLog.Flush("SendCommentList() api/SRComment bad Status: {0} Mess: {1}", apir.Status, apir.Message);
                rv = false;
            }
            else
            {
                foreach (CommentData ls in commentList)
                {
                    // Requests that are no longer in statusData are ignored.
                    StatusData s = statusData.Find(x => x.RequestId == ls.RequestId);
                    if (s != null)
                        s.Comment = ls.Comments;
                }
            }

            return rv;
        }

        /// <summary>
        /// Writes one column of azteca.request directly with a formatted UPDATE; the column name is
        /// inserted as given and only the value passes through SqlHelper.FixUp. Returns
        /// DoSQLFormat's result.
        /// </summary>
        private bool SetDBValue(SqlStmt stmt, int RequestId, string column, string value)
        {
            return stmt.DoSQLFormat("UPDATE azteca.request SET {1} = '{2}' WHERE requestid = {0}", RequestId, column, SqlHelper.FixUp(value));
        }

        /// <summary>
        /// Routes a single-column update: with NewCityWorks on, it sends RequestId plus the column
        /// as a JSON pair to AMS/ServiceRequest/update and reports whether the status was OK;
        /// otherwise it falls back to SetDBValue. Callers use it for Resolution and ProbLocation,
        /// while ProbAddress always goes through SetDBValue.
        /// </summary>
        private bool SetValue(SqlStmt stmt, int RequestId, string column, string value)
        {
            if (Properties.Settings.Default.NewCityWorks)
            {
                string jsonList = WebService.BuildJSON(new List<NameValue>()
                {
                    new NameValue("RequestId", RequestId),
                    new NameValue(column, value)
                });

                messLog.Flush("Request Update Json {0}", jsonList);
                // The JSON is URI-escaped because it travels in the query string of a GET.
                APIResponse rv = WebService.PerformCWGet(string.Format("AMS/ServiceRequest/update?data={0}&token={1}", Uri.EscapeDataString(jsonList), WebService.Token));
                if (rv.Status != APIResponse.ResponseOK)
                    messLog.Flush("Request update error {0}", rv.Message);
                return rv.Status == APIResponse.ResponseOK;
            }
            else
                return SetDBValue(stmt, RequestId, column, value);
        }

        /// <summary>
        /// Moves a request's point to the change's X and Y through AMS/ServiceRequest/move, always
        /// through the API whatever NewCityWorks says, sending the fixed WKID 26917 with the
        /// coordinates. Returns true only on an OK status.
        /// </summary>
        private bool MoveXY(ChangeData cd)
        {
            string jsonList = WebService.BuildJSON(new List<NameValue>()
                {
                    new NameValue("RequestId", cd.RequestId),
                    new NameValue("X", cd.X),
                    new NameValue("Y", cd.Y),
                    new NameValue("WKID", 26917)
                });

            messLog.Flush("Move XY Json {0}", jsonList);
            APIResponse rv = WebService.PerformCWGet(string.Format("AMS/ServiceRequest/move?data={0}&token={1}", Uri.EscapeDataString(jsonList), WebService.Token));
            if (rv.Status != APIResponse.ResponseOK)
                messLog.Flush("Move XY error {0}", rv.Message);
            return rv.Status == APIResponse.ResponseOK;

        }

        /// <summary>
        /// Looks up the RCAID stored for this request in CWRCA.CW_RCA; when no row is found the
        /// request's existing OtherSystemId is returned unchanged. CheckForServiceRequests uses it
        /// to fill OtherSystemId before posting new requests.
        /// </summary>
        private string GetOracleDeficiencyId(SqlStmt stmt, ServiceRequest s)
        {
            string rv = s.OtherSystemId;
            if (stmt.DoSQLFormat("SELECT RCAID FROM CWRCA.CW_RCA WHERE REQUESTID = {0}", s.RequestId))
                rv = stmt.fetch("RCAID");
            return rv;
        }

        /// <summary>
        /// Records the pairing of a new request id with the deficiency id that produced it as one
        /// INSERT into CWRCA.CW_RCA, which GetOracleDeficiencyId later reads back. The RCAID is
        /// stored as text and the insert result is not checked.
        /// </summary>
        private void SaveOracleDeficiencyId(SqlStmt stmt, int srId, int defId)
        {
            SqlHelper h = new SqlHelper(SqlHelper.dbType.Oracle);
            h.Add("REQUESTID", srId);
            h.Add("RCAID", defId.ToString());
            stmt.DoSQLFormat(h.BuildInsert("INSERT INTO CWRCA.CW_RCA"));
        }

        /// <summary>
        /// Rebuilds each tracked request's full comment history as one '|'-separated string and
        /// queues it when it differs from the cached Comment. Batches of 50 go to SendCommentList;
        /// a failed batch stops the scan, and any remainder under 50 is sent at the end.
        /// </summary>
        private void CheckCommentChange()
        {
            if (statusData == null)
                return;

            SqlStmt stmt = new SqlStmt("MainConn");
            // A second statement is needed because author lookups run while stmt is still walking
            // the comment rows.
            SqlStmt stmtEmp = new SqlStmt("MainConn");
            stmt.Mess = messLog;
            stmtEmp.Mess = messLog;
            try
            {
                List<CommentData> commentList = new List<CommentData>();
                foreach (StatusData ls in statusData)
                {
                    string s = string.Empty;
                    bool more;
                    if (Properties.Settings.Default.NewCityWorks)
                    {
                        // With NewCityWorks on, comments come from SERVICEREQUESTCOMMENT in
                        // commentid order; the old schema reads REQUESTCOMMENT in seqid order.
                        more = stmt.DoSQLFormat("SELECT * FROM AZTECA.SERVICEREQUESTCOMMENT WHERE REQUESTID = {0} ORDER BY commentid", ls.RequestId);
                        while (more)
                        {
                            // A separator is added before each row unless the text already ends
                            // with one, so a comment ending in '|' does not produce an empty
                            // segment.
                            if (s.Length > 0 && s.EndsWith("|") == false)
                                s += "|";
                            string comment = stmt.fetch("comments");
                            if (comment.Length > 0)
                            {
                                // Comments not already starting with By get an author prefix from
                                // the employee table: text Pothole by uniquename ABC becomes By
                                // ABC, a colon, the yyy-MM-dd HH:mm creation time, '|' and
                                // Pothole. An author id of 0 or one with no employee row leaves
                                // the text as it is.
                                if (comment.StartsWith("By") == false)
                                {
                                    int eId = stmt.ifetch("authorsid");
                                    if (eId > 0 && stmtEmp.DoSQLFormat("SELECT * FROM AZTECA.EMPLOYEE WHERE employeesid = {0}", eId))
                                        comment = string.Format("By {0}: {1}|{2}", stmtEmp.fetch("uniquename"), stmt.dtfetch("datecreated").ToString("yyy-MM-dd HH:mm"), comment);
                                }
                                s += comment;
                            }
                            more = stmt.dbSkip();
                        }
                    }
                    else
                    {
                        more = stmt.DoSQLFormat("SELECT * FROM AZTECA.REQUESTCOMMENT WHERE REQUESTID = {0} ORDER BY seqid", ls.RequestId);
                        while (more)
                        {
                            if (s.Length > 0 && s.EndsWith("|") == false)
                                s += "|";
                            s += stmt.fetch("comments");
                            more = stmt.dbSkip();
                        }
                    }
                
                    // Line breaks become '|' as well, so comments a and b\r\nc end up as a|b|c.
                    // Requests with no comment text are never queued.
                    if (s != string.Empty)
                    {
                        s = s.Replace("\r\n", "|");
                        if (ls.Comment == null || ls.Comment != s)
                        {
                            CommentData cd = new CommentData();
                            cd.RequestId = ls.RequestId;
                            cd.Comments = s;
                            commentList.Add(cd);
                            messLog.Flush("Comment Diff SR {0} Comment {1}", cd.RequestId, s);
                        }
                    }

                    // Checked after each request, which caps every batch at 50 entries.
                    if (commentList.Count >= 50)
                    {
                        bool sent = SendCommentList(commentList);
                        commentList.Clear();
                        if (sent == false)
                            break;
                    }
                }

                // Trailing partial batch; its failure is only logged inside SendCommentList.
                if (commentList.Count > 0)
                    SendCommentList(commentList);
            }
            catch (Exception ex)
            {
                // Any exception ends the scan; batches already sent keep their cache updates.
                messLog.Flush("CheckCommentChange() Excp: {0}", ex.Message);
            }
            finally
            {
                stmt.Close();
                stmtEmp.Close();
            }
        }

        /// <summary>
        /// Counterpart of SendCommentList for locations: posts a batch to api/SRLocation and, only
        /// on an OK status, copies SRX, SRY and ProbLocation into the matching cached entries so
        /// they stop counting as changed.
        /// </summary>
        private bool SendLocationList(List<StatusData> locationList)
        {
            bool rv = true;

            messLog.Flush("SendLocationList() sending {0} locations", locationList.Count);
            string jsonValues = JsonConvert.SerializeObject(locationList.ToArray());
            SRResponse apir = (SRResponse)WebService.JsonPostOBRAZO<SRResponse>("api/SRLocation", jsonValues);
            if (apir.Status != APIResponse.ResponseOK)
            {
                messLog.Flush("SendLocationList() api/SRLocation bad Status: {0} Mess: {1}", apir.Status, apir.Message);
                rv = false;
            }
            else
            {
                foreach (StatusData ls in locationList)
                {
                    StatusData s = statusData.Find(x => x.RequestId == ls.RequestId);
                    if (s != null)
                    {
                        s.SRX = ls.SRX;
                        s.SRY = ls.SRY;
                        s.ProbLocation = ls.ProbLocation;
                    }
                }
            }

            return rv;
        }

        /// <summary>
        /// Returns the first entry in the image decoder list whose FormatID matches the format's
        /// Guid, or null when none does; saveImage passes the result to Image.Save.
        /// </summary>
        private ImageCodecInfo GetEncoder(ImageFormat format)
        {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();
            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

        /// <summary>
        /// Re-encodes the image at fileName as a JPEG at outputName with quality 100, adding
        /// location and comment properties first when the image lacks them. Returns true only if
        /// the JPEG was written; file-read errors and decode or save errors are caught separately
        /// and logged as exception2 and exception1.
        /// </summary>
        private bool saveImage(string fileName, string outputName, string comment, double dlat, double dlon)
        {
            bool rc = false;
            try {
			byte[] fileBytes = null;
			// The whole file is read into memory so the image is decoded from a MemoryStream
			// rather than from an open file.
			using (FileStream FS = new FileStream(fileName, FileMode.Open)) {
				fileBytes = new byte[FS.Length];
				FS.Read(fileBytes, 0, fileBytes.Length);
			}

			if (fileBytes != null && fileBytes.Length > 0) {
				try {
					// The stream stays open for the image's lifetime because Image.FromStream
					// needs it while the image is in use.
					using (MemoryStream imgStream = new MemoryStream(fileBytes, false))
					{
						using (System.Drawing.Image img = System.Drawing.Image.FromStream(imgStream))
						{
						List<int> propIds = new List<int>(img.PropertyIdList);
						// Location properties are written only when the image has no property with
						// id 2; an image that already carries one keeps its own values.
						if (propIds.Contains(2) == false) {
							NorleRio.GPSRational lat = new GPSRational(dlat);
							NorleRio.GPSRational lon = new GPSRational(dlon);

							// PropertyItem has no public constructor, so an existing item is
							// reused, or one is created through its non-public constructor when
							// the image has none. The same object is then reassigned and set once
							// for each of ids 1 to 4.
							PropertyItem propLat = img.PropertyItems.Length > 0 ? img.PropertyItems[0] : (PropertyItem)Activator.CreateInstance(typeof(PropertyItem), true);
							propLat.Id = 1;
							propLat.Type = 2;
							propLat.Len = 2;
							// Ids 1 and 3 get the fixed two-byte strings N and W with their
							// terminators, while ids 2 and 4 get the GPSRational bytes built from
							// dlat and dlon.
							propLat.Value = System.Text.Encoding.ASCII.GetBytes("N\0");
							img.SetPropertyItem(propLat);
							propLat.Id = 2;
							propLat.Type = 5;
							propLat.Len = lat.bytes.Length;
							propLat.Value = lat.bytes;
							img.SetPropertyItem(propLat);
							propLat.Id = 3;
							propLat.Type = 2;
							propLat.Len = 2;
							propLat.Value = System.Text.Encoding.ASCII.GetBytes("W\0");
							img.SetPropertyItem(propLat);
							propLat.Id = 4;
							propLat.Type = 5;
							propLat.Len = lat.bytes.Length;
							propLat.Value = lon.bytes;
							img.SetPropertyItem(propLat);
						}

						// The comment is stored under id 0x9286 only if that id is missing, as a
						// null-terminated ASCII string whose Len matches its byte count; for the
						// comment SR: 42 that is 7 bytes.
						if (propIds.Contains(0x9286) == false) {
							PropertyItem prop = img.PropertyItems.Length > 0 ? img.PropertyItems[0] : (PropertyItem)Activator.CreateInstance(typeof(PropertyItem), true);
							prop.Id = 0x9286;
							prop.Type = 2;
							prop.Value = System.Text.Encoding.ASCII.GetBytes(string.Format("{0}\0", comment));
							prop.Len = prop.Value.Length;
							img.SetPropertyItem(prop);
						}

						// Quality 100 is passed as a long because the EncoderParameter overload
						// chosen sets the value type from the argument.
						EncoderParameters ep = new EncoderParameters(1);
						ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
						// FileMode.Create overwrites an existing file of the same name.
						using (FileStream FS = new FileStream(outputName, FileMode.Create)) {
							img.Save(FS, GetEncoder(ImageFormat.Jpeg), ep);
						}
						rc = true;
						}
					}
				} catch (Exception ex) {
					messLog.Flush("saveImage() exception1: {0}", ex.Message);
				}
			}
            } catch (Exception ex) {
                messLog.Flush("saveImage() exception2: {0}", ex.Message);
            }
            return rc;
        }

        /// <summary>
        /// Pulls pending image records from api/SRImage, downloads each to a shared temporary file,
        /// converts it with saveImage to image{Id}.jpg and uploads that JPEG as an attachment of
        /// its request. The ids of images that converted are then acknowledged to api/SRImage in
        /// one post, and the converted JPEGs are deleted.
        /// </summary>
        private void CheckForImages()
        {
            try
            {
                ImageInfo[] imgInfo = WebService.PerformOBRAZOGet<ImageInfo[]>("api/SRImage");
                if (imgInfo != null)
                {
                    RequestIdList idList = new RequestIdList();
                    List<string> files = new List<string>();

                    foreach (ImageInfo i in imgInfo)
                    {
                        string path = MessLog.ApplicationPath();
                        // Every download reuses the same images\image.png path, so each image must
                        // be converted before the next one overwrites it. The folder is appended
                        // directly to ApplicationPath, which therefore has to end with a
                        // separator.
                        string f = string.Format("{0}images\\image.png", path);

                        messLog.Flush("Downloading Image {0}", i.URL);
                        bool error = false;
                        using (WebClient wc = new WebClient())
                        {
                            try
                            {
                                // A failed download is logged and the image is skipped without
                                // being added to the acknowledged ids.
                                wc.DownloadFile(new Uri(i.URL), f);
                            }
                            catch (Exception ex)
                            {
                                messLog.Flush("CheckForImages() Download exception: {0} inner: {1}", ex.Message, ex.InnerException == null ? string.Empty : ex.InnerException.Message);
                                error = true;
                            }
                        }

                        if (error == false)
                        {
                            string f2 = string.Format("{0}images\\image{1}.jpg", path, i.Id);
                            files.Add(f2);
                            // If conversion fails the loop moves on before the id is acknowledged
                            // or anything is uploaded; the JPEG path is already in files, so any
                            // partial output still gets deleted.
                            if (!saveImage(f, f2, string.Format("SR: {0}", i.RequestId), (double)i.Lat, (double)i.Lon))
                                continue;
                            // The id is queued for acknowledgement before the upload, so it is
                            // acknowledged even if the upload below returns an error.
                            idList.RequestIds.Add(i.Id.ToString());

                            string jsonValues;
                            // The two settings use different attachment shapes: the newer one
                            // names the file in Attachment with AttachmentType 0, the older one in
                            // Filename.
                            if (Properties.Settings.Default.NewCityWorks)
                                jsonValues = JsonConvert.SerializeObject(new AttachmentDataNew()
                                {
                                    RequestId = i.RequestId,
                                    Comments = "Captured via Patrol Tablet",
                                    AttachmentType = 0,
                                    Attachment = Path.GetFileName(f2)
                                });
                            else
                                jsonValues = JsonConvert.SerializeObject(new AttachmentData()
                                    {
                                        RequestId = i.RequestId,
                                        Comments = "Captured via Patrol Tablet",
                                        Filename = Path.GetFileName(f2)
                                    });

                            MultiPartFormUpload mp = new MultiPartFormUpload();
                            NameValueCollection fields = new NameValueCollection();
                            fields.Add("data", jsonValues);
                            fields.Add("token", WebService.Token);

                            List<FileInfo> fileList = new List<FileInfo>() { new FileInfo(f2) };
                            // The attachment call goes to the configured base URL as a multipart
                            // upload carrying the JSON and token as form fields and the JPEG as
                            // the file part.
                            Uri uri = new Uri(new Uri(WebService.FixUri( Properties.Settings.Default.cityWorksURL)), "AMS/attachments/addrequestattachment");
                            APIResponse rv = mp.Upload(uri, null, fields, fileList);

                            if (rv.Status != APIResponse.ResponseOK)
                                messLog.Flush("Request attachment error: {0} Mess: {1}", rv.Status, rv.Message);
                            else
                            {
                                RequestAttachment ra = rv.Value.ToObject<RequestAttachment>();
                                messLog.Flush("Attached Image {0} to SR {1} Id {2}", f2, i.RequestId, ra.Id);
                            }
                        }
                    }

                    // Posted even when no image converted, in which case the id list is empty.
                    string jsonValues2 = JsonConvert.SerializeObject(idList, Newtonsoft.Json.Formatting.None);
                    SRResponse apir = (SRResponse)WebService.JsonPostOBRAZO<SRResponse>("api/SRImage", jsonValues2);
                    if (apir.Status != APIResponse.ResponseOK)
                        messLog.Flush("api/SRImage post failed Err: {0} Mess: {1}", apir.Status, apir.Message);

                    // Only converted JPEGs are deleted, and delete errors are ignored; the shared
                    // image.png is left for the next download to overwrite.
                    foreach (string f in files)
                    {
                        try
                        {
                            File.Delete(f);
                        } catch
                        {

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown in the loop skips the acknowledgement post and the
                // deletions.
                messLog.Flush("CheckForImages() exception: {0} inner: {1}", ex.Message, ex.InnerException == null ? string.Empty : ex.InnerException.Message);
            }
        }

        /// <summary>
        /// Compares each tracked request's srx, sry and problocation in azteca.request with the
        /// cached values and sends those that differ to SendLocationList in batches of 50, stopping
        /// at the first failed batch. It has no catch block, so an exception propagates out of
        /// DoWork after the statement is closed.
        /// </summary>
        private void CheckLocationChange()
        {
            if (statusData == null)
                return;

            SqlStmt stmt = new SqlStmt("MainConn");
            stmt.Mess = messLog;
            try
            {
                List<StatusData> locationList = new List<StatusData>();
                foreach (StatusData ls in statusData)
                {
                    // A request with no row is left alone, neither queued nor removed.
                    if (stmt.DoSQLFormat("SELECT srx, sry, problocation FROM AZTECA.REQUEST WHERE REQUESTID = {0}", ls.RequestId))
                    {
                        decimal x = stmt.cfetch("srx");
                        decimal y = stmt.cfetch("sry");
                        string loc = stmt.fetch("problocation");

                        // Any one of the three differing queues the full current row; a changed
                        // problocation alone still sends srx and sry.
                        if (x != ls.SRX || y != ls.SRY || loc != ls.ProbLocation)
                        {
                            StatusData sd = new StatusData();
                            sd.SRX = x;
                            sd.SRY = y;
                            sd.ProbLocation = loc;
                            sd.RequestId = ls.RequestId;
                            locationList.Add(sd);
                            messLog.Flush("Req {0} SRX {1} SRY {2} X {3} Y {4} Loc {5}", sd.RequestId, sd.SRX, sd.SRY, x, y, loc);
                        }
                    }

                    if (locationList.Count >= 50)
                    {
                        bool sent = SendLocationList(locationList);
                        locationList.Clear();
                        if (sent == false)
                            break;
                    }
                }

                if (locationList.Count > 0)
                    SendLocationList(locationList);
            }
            finally
            {
                stmt.Close();
            }
        }

        /// <summary>
        /// Strips a name down to characters usable in a local file name: first any run of non-ASCII
        /// characters, then each invalid file-name or path character, then '#'. For example
        /// Ré#port?.jpg loses é, then ?, then #, giving Rport.jpg.
        /// </summary>
        private string FixFileName(string fn)
        {
            string invalid = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());

            fn = Regex.Replace(fn, @"[^\u0000-\u007F]+", string.Empty);

            foreach (char c in invalid)
                fn = fn.Replace(c.ToString(), string.Empty);
            fn = fn.Replace("#", string.Empty);
            return fn;
        }

        /// <summary>
        /// Asks the API for the attachments of every tracked request, 50 request ids per call, and
        /// works out a URL to publish for each attachment not yet in that request's AttachIds.
        /// Attachments not added by PATROL are copied to a local folder and uploaded to the object
        /// store; PATROL ones derive the value from their file name. All URLs go to api/SRNewAttach
        /// in one post, and only after it succeeds are the ids added to AttachIds, so a failed post
        /// leaves them to be processed again next time.
        /// </summary>
        private void CheckForAttachments()
        {
            if (statusData == null)
                return;

            try
            {
                int max = 50;
                messLog.Flush("CheckForAttachments() statusData Count {0}", statusData.Count);
                List<ImageInfo> imgInfo = new List<ImageInfo>();
                for (int counter = 0; counter < statusData.Count; counter += max)
                {
                    RequestIdListInt idList = new RequestIdListInt();
                    // The loop body is empty; the increment clause adds the ids from counter to
                    // counter+49, so 120 tracked requests give calls of 50, 50 and 20 ids.
                    for (int ndx = counter; ndx < counter + max && ndx < statusData.Count; idList.RequestIds.Add(statusData[ndx++].RequestId)) ;

                    string jsonValues = JsonConvert.SerializeObject(idList, Newtonsoft.Json.Formatting.None);
                    messLog.Flush("jsonValues {0}", jsonValues);
                    APIResponse apir = (APIResponse)WebService.PerformCWGet<APIResponse>(string.Format("AMS/Attachments/RequestAttachments?data={0}&token={1}", jsonValues, WebService.Token));
                    if (apir.Status == APIResponse.ResponseOK && apir.Value != null)
                    {
                        AttachmentResp[] ar = apir.Value.ToObject<AttachmentResp[]>();

                        for (int ctr = 0; ctr < ar.Length; ctr++)
                        {
                            AttachmentResp a = ar[ctr];
                            StatusData s = statusData.Find(x => x.RequestId == a.RequestId);
                            // Attachments of untracked requests, or ones already published, are
                            // skipped.
                            if (s != null && s.AttachIds.IndexOf(a.Id) == -1)
                            {
                                {
                                    // Doubled backslashes are collapsed and paths of 3 characters
                                    // or fewer are skipped. Otherwise the first two characters are
                                    // replaced by the ImagePath setting: for D:\docs\a.jpg the
                                    // source becomes ImagePath followed by \docs\a.jpg, and the
                                    // local name is a.jpg.
                                    string cloudImagesDir = a.Attachment.Replace("\\\\", "\\");
                                    if (cloudImagesDir.Length > 3)
                                    {
                                        cloudImagesDir = cloudImagesDir.Substring(2);
                                        cloudImagesDir = string.Format("{0}{1}", Properties.Settings.Default.ImagePath, cloudImagesDir);
                                        string destImagePath = FixFileName(Path.GetFileName(cloudImagesDir));
                                        string url = string.Empty;
                                        // Non-PATROL files are copied into a per-request folder,
                                        // then read back and put under
                                        // public/CustCode/RequestId/name in the configured bucket.
                                        // The URL is computed before the upload and cleared if
                                        // putObject returns false, so that attachment is not
                                        // published.
                                        if (a.AttachedBy.StartsWith("PATROL") == false)
                                        {
                                            try
                                            {
                                                Directory.CreateDirectory(string.Format(@"e:\CityWorksServiceProd\Attachments\{0}", a.RequestId));
                                                string attachPath = string.Format(@"e:\CityWorksServiceProd\Attachments\{0}\{1}", a.RequestId, destImagePath);
                                                // The copy overwrites a previous copy of the same
                                                // name.
                                                System.IO.File.Copy(cloudImagesDir, attachPath, true);
                                                string amzKey = string.Format("public/{0}/{1}/{2}", Properties.Settings.Default.CustCode, a.RequestId, destImagePath);
                                                url = objStore.getURL(Properties.Settings.Default.amzBucket, amzKey);

                                                byte[] fileBytes = null;
                                                using (FileStream FS = new FileStream(attachPath, FileMode.Open))
                                                {
                                                    fileBytes = new byte[FS.Length];
                                                    FS.Read(fileBytes, 0, fileBytes.Length);
                                                }

                                                if (fileBytes != null && !objStore.putObject(Properties.Settings.Default.amzBucket, amzKey, fileBytes, 60000))
                                                {
                                                    messLog.Flush("putObject failed for key {0} Error {1}", amzKey, objStore.lastError);
                                                    url = string.Empty;
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                messLog.Flush("CheckForAttachments() File {1} Excp: {0}", ex.Message, destImagePath);
                                            }
                                        }
                                        else
                                        {
                                            // PATROL files use their name without extension, minus
                                            // its first five characters; a name like image123.jpg,
                                            // as written by CheckForImages, yields 123. Names
                                            // whose root has five characters or fewer are logged
                                            // and skipped.
                                            string root = Path.ChangeExtension(destImagePath, null);
                                            if (root.Length > 5)
                                                url = root.Substring(5);
                                            else
                                                messLog.Flush("CheckForAttachments() File {0} Invalid file name", destImagePath);
                                        }

                                        // Only attachments with a URL are published; the rest are
                                        // not added to AttachIds and are tried again on the next
                                        // pass.
                                        if (url != string.Empty)
                                        {
                                            ImageInfo ii = new ImageInfo();
                                            ii.Id = a.Id;
                                            ii.FileName = destImagePath;
                                            ii.RDate = a.DateTimeAttached;
                                            ii.RequestId = a.RequestId;
                                            ii.URL = url;
                                            ii.Comments = a.Comments;
                                            ii.AttachedBy = a.AttachedBy;
                                            imgInfo.Add(ii);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (imgInfo.Count > 0)
                {
                    string jsonData = JsonConvert.SerializeObject(imgInfo.ToArray());
                    // One post carries the new attachments from all batches together.
                    SRResponse apir2 = (SRResponse)WebService.JsonPostOBRAZO<SRResponse>("api/SRNewAttach", jsonData);
                    if (apir2.Status != APIResponse.ResponseOK)
                        messLog.Flush("CheckForAttachments() api/SRNewAttach bad Status: {0} Mess: {1}", apir2.Status, apir2.Message);
                    else
                    {
                        messLog.Flush("CheckForAttachments() sent {0}", imgInfo.Count);
                        foreach (ImageInfo ii in imgInfo)
                        {
                            StatusData s = statusData.Find(x => x.RequestId == ii.RequestId);
                            if (s != null && s.AttachIds.IndexOf(ii.Id) == -1)
                                s.AttachIds.Add(ii.Id);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                messLog.Flush("CheckForAttachments() Excp: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Refreshes the tracked request set: it finds open requests for the configured problem
        /// types, loads statusData from api/SRList on first use, pushes any request not yet tracked
        /// to api/SRCreate, and sends tracked requests missing from the open set to api/SRCloseReq.
        /// The Active flag marks which tracked entries this search returned. A failure while
        /// creating skips the close step, and CheckForAttachments runs only when that step is
        /// reached.
        /// </summary>
        private void CheckForServiceRequests()
        {
            SqlStmt stmt = new SqlStmt("MainConn");
            stmt.Mess = messLog;
            try
            {
                // The api/SRClose result is only logged; a failure does not stop the refresh.
                SRResponse apir = WebService.PerformOBRAZOGet<SRResponse>("api/SRClose");
                if (apir.Status != APIResponse.ResponseOK)
                    messLog.Flush("SRClose failed, status {0}", apir.Status);

                bool bDoStuff;
                List<string> srIds = new List<string>();
                ServiceRequestSearchList srsl = new ServiceRequestSearchList();
                // Search criteria: at most 2000 results, the four listed statuses, problem ids of
                // forms with a positive displayOrder, and initiation dates from 120 days ago to 2
                // days ahead, both at midnight.
                srsl.MaxResults = 2000;
                srsl.Status.Add("OPEN");
                srsl.Status.Add("IP");
                srsl.Status.Add("ASSIGNED");
                srsl.Status.Add("HOLD");
                foreach (DataAPI.Models.customForms.form f in aform.forms)
                {
                    if (f.displayOrder > 0)
                        srsl.ProblemSid.Add(f.problemSid);
                }

                srsl.DateTimeInitBegin = DateTime.Now.AddDays(-120).Date;
                srsl.DateTimeInitEnd = DateTime.Now.AddDays(2).Date;
                if (Properties.Settings.Default.NewCityWorks)
                {
                    string jsonList = JsonConvert.SerializeObject(srsl, Newtonsoft.Json.Formatting.None);
                    messLog.Flush("CheckForServiceRequests() Json {0}", jsonList);
                    ValueList vl = WebService.PerformCWGet<ValueList>(string.Format("AMS/ServiceRequest/search?data={0}&token={1}", Uri.EscapeDataString(jsonList), WebService.Token));
                    // With the API, success means a non-null reply with Status 0, and Value holds
                    // the request ids as strings.
                    bDoStuff = vl != null && vl.Status == 0;

                    if (bDoStuff)
                        srIds.AddRange(vl.Value);
                }
                else
                {
                    // The SQL path applies the same statuses and problem ids but only the lower
                    // 120-day bound on datetimeinit.
                    bDoStuff = stmt.DoSQLFormat("SELECT requestid FROM azteca.request WHERE datetimeinit > sysdate - 120 and problemsid in ({0}) and status in ('OPEN', 'IP', 'ASSIGNED', 'HOLD')", String.Join(",", srsl.ProblemSid));
                    while (bDoStuff)
                    {
                        srIds.Add(stmt.fetch("requestid"));
                        bDoStuff = stmt.dbSkip();
                    }
                    // After the fetch loop bDoStuff is false, so it is reset from LastError; an
                    // empty result still counts as success.
                    bDoStuff = stmt.LastError == string.Empty;
                }

                if (bDoStuff)
                {
                    messLog.Flush("Found {0} SRs in Oracle", srIds.Count);
                    // statusData is loaded from api/SRList only once; later calls keep and update
                    // the same list.
                    if (statusData == null)
                    {
                        StatusData[] sd = WebService.PerformOBRAZOGet<StatusData[]>("api/SRList");
                        if (sd != null)
                        {
                            statusData = new List<StatusData>();
                            statusData.AddRange(sd);
                        }
                        messLog.Flush("CheckForServiceRequests() SRList has {0} elements", sd == null ? "Null" : sd.Length.ToString());
                    }

                    if (statusData == null)
                        messLog.Flush("CheckForServiceRequests() error getting StatusData list");
                    else
                    {
                        // Every entry starts inactive and is reactivated only if the search
                        // returned it; whatever stays inactive is closed below.
                        foreach (StatusData sd in statusData)
                            sd.Active = false;

                        List<int> reqIds = new List<int>();
                        foreach (string sId in srIds)
                        {
                            // Ids are parsed as integers; a non-numeric id throws and the catch
                            // ends the whole refresh.
                            int reqId = int.Parse(sId);
                            StatusData sd = statusData.Find(x => x.RequestId == reqId);
                            if (sd == null)
                                reqIds.Add(reqId);
                            else
                                sd.Active = true;
                        }

                        // New ids are fetched in chunks of 50, so 120 new ids give chunks of 50,
                        // 50 and 20; the newer API takes integer ids, the older one string ids.
                        int max = 50;
                        bool bError = false;
                        for (int counter = 0; counter < reqIds.Count; counter += max)
                        {
                            string jsonList;
                            if (Properties.Settings.Default.NewCityWorks)
                            {
                                RequestIdListInt idList = new RequestIdListInt();
                                for (int ndx = counter; ndx < counter + max && ndx < reqIds.Count; idList.RequestIds.Add(reqIds[ndx++])) ;
                                jsonList = JsonConvert.SerializeObject(idList, Newtonsoft.Json.Formatting.None);
                            }
                            else
                            {
                                RequestIdList idList = new RequestIdList();
                                for (int ndx = counter; ndx < counter + max && ndx < reqIds.Count; idList.RequestIds.Add(reqIds[ndx++].ToString()));
                                jsonList = JsonConvert.SerializeObject(idList, Newtonsoft.Json.Formatting.None);
                            }
                            APIResponse apir2 = WebService.PerformCWGet(string.Format("AMS/ServiceRequest/ByIds?data={0}&token={1}", Uri.EscapeDataString(jsonList), WebService.Token));
                            if (apir2.Status == APIResponse.ResponseOK)
                            {
                                // Each fetched request gets its deficiency id before the chunk is
                                // posted, so OBRAZO receives the link stored by
                                // SaveOracleDeficiencyId.
                                ServiceRequest[] sr = apir2.Value.ToObject<ServiceRequest[]>();
                                foreach (ServiceRequest s in sr)
                                    s.OtherSystemId = GetOracleDeficiencyId(stmt, s);

                                string jsonValues = JsonConvert.SerializeObject(sr.ToArray());
                                messLog.Flush(jsonValues);
                                SRResponse apir3 = (SRResponse)WebService.JsonPostOBRAZO<SRResponse>("api/SRCreate", jsonValues);
                                if (apir3.Status != APIResponse.ResponseOK)
                                {
                                    messLog.Flush("CheckForServiceRequests() api/SRCreate bad Status: {0} Mess: {1}", apir3.Status, apir3.Message);
                                    bError = true;
                                    break;
                                }
                                else
                                {
                                    foreach (ServiceRequest s in sr)
                                    {
                                        // Created entries are added as active, with null
                                        // coordinates stored as 0, so they survive the close step
                                        // of this same call.
                                        StatusData sd = new StatusData();
                                        sd.Active = true;
                                        sd.RequestId = s.RequestId;
                                        sd.SRX = s.SRX == null ? 0 : (decimal)s.SRX;
                                        sd.SRY = s.SRY == null ? 0 : (decimal)s.SRY;
                                        sd.ProbLocation = s.ProbLocation;
                                        statusData.Add(sd);
                                    }
                                }
                            }
                            else
                            {
                                // A failed chunk stops creation and sets bError, which skips the
                                // close step and the attachment check.
                                messLog.Flush("CheckForServiceRequests() ByIds bad Status: {0} Mess: {1}", apir2.Status, apir2.Message);
                                bError = true;
                                break;
                            }
                        }

                        if (bError == false)
                        {

                            // Inactive entries are removed from statusData only after
                            // api/SRCloseReq accepts them; on failure they stay and are sent again
                            // on the next refresh.
                            List<int> needsClose = new List<int>();
                            foreach (StatusData sd in statusData)
                            {
                                if (!sd.Active)
                                    needsClose.Add(sd.RequestId);
                            }

                            if (needsClose.Count > 0)
                            {
                                messLog.Flush("CheckForServiceRequests() Closing {0} SR's", needsClose.Count);
                                string jsonValues = JsonConvert.SerializeObject(needsClose.ToArray());
                                SRResponse apir4 = (SRResponse)WebService.JsonPostOBRAZO<SRResponse>("api/SRCloseReq", jsonValues);
                                if (apir4.Status != APIResponse.ResponseOK)
                                    messLog.Flush("CheckForServiceRequest() api/SRCloseReq Status: {0} Mess: {1}", apir4.Status, apir4.Message);
                                else
                                    statusData.RemoveAll(x => !x.Active);
                            }

                            CheckForAttachments();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                messLog.Flush("CheckForServiceRequests() Excp: {0}", ex.Message);
            }
            finally
            {
                stmt.Close();
            }
        }

        /// <summary>
        /// Maps a district code to the employee sid found by RetrieveYardUsers, or -1 when the
        /// district has no entry, in which case CheckForDeficiencies leaves SubmitTo out.
        /// </summary>
        private int GetSubmitTo(string district)
        {
            int rv = -1;
            int idVal;
            if (userDict.TryGetValue(district, out idVal))
                rv = idVal;
            return rv;
        }

        /// <summary>
        /// Takes one new deficiency from api/SRNew, creates a service request for it, stores the
        /// request-to-deficiency link, links a work order and sets Resolution when the deficiency
        /// is finished, fills ProbAddress and ProbLocation, adds the details as a comment and
        /// reports the new request to api/SRCreate. Returns true only when that last post succeeds,
        /// which makes DoWork call it again after a short pause; a null reply, a create failure or
        /// an exception returns false.
        /// </summary>
        private bool CheckForDeficiencies()
        {
            bool bNouns = false;
            SqlStmt stmt = new SqlStmt("MainConn");
            stmt.Mess = messLog;
            try
            {
                DefRequest dr = WebService.PerformOBRAZOGet<DefRequest>("api/SRNew");

                if (dr == null)
                    messLog.Flush("CheckForDeficiencies() nothing yet");
                else
                {
                    messLog.Flush("After PerformOBRAZOGet()");

                    List<NameValue> jsonList = new List<NameValue>();
                    jsonList.Add(new NameValue("ProblemSid", dr.ProblemSid));
                    // A zero latitude means no position, and X and Y are then sent as -9999.
                    // Otherwise the utm.FromLatLong outputs are passed crossed, its y going to X
                    // and its x to Y.
                    if (dr.Lat != 0)
                    {
                        double x, y;
                        string zone;

                        utm.FromLatLong(dr.Lat, dr.Lon, out x, out y, out zone);
                        jsonList.Add(new NameValue("X", y));
                        jsonList.Add(new NameValue("Y", x));
                    }
                    else
                    {
                        jsonList.Add(new NameValue("X", -9999d));
                        jsonList.Add(new NameValue("Y", -9999d));
                    }

                    jsonList.Add(new NameValue("Location", dr.ProbLocation));

                    // District is sent whenever present, but SubmitTo only for unfinished
                    // deficiencies whose district has a yard user.
                    if (dr.District != null)
                    {
                        jsonList.Add(new NameValue("District", dr.District));
                        if (!dr.Finished)
                        {
                            messLog.Flush("In GetSubmitTo() {0}", dr.District);
                            int submitTo = GetSubmitTo(dr.District);
                            if (submitTo != -1)
                            {
                                messLog.Flush("SubmitTo: {0}", submitTo);
                                jsonList.Add(new NameValue("SubmitTo", submitTo));
                            }
                        }
                    }
                    string jsonCreate = WebService.BuildJSON(jsonList);
                    messLog.Flush("CheckForDeficienies() jsonCreate {0}", jsonCreate);
                    APIResponse apir = WebService.PerformCWGet(string.Format("AMS/ServiceRequest/create?data={0}&token={1}", Uri.EscapeDataString(jsonCreate), WebService.Token));
                    if (apir.Status == APIResponse.ResponseOK)
                    {
                        List<ServiceRequest> updates = new List<ServiceRequest>();

                        ServiceRequest sr = apir.Value.ToObject<ServiceRequest>();
                        updates.Add(sr);
                        sr.OtherSystemId = dr.DefId.ToString();
                        // The link is stored right after creation, before the optional steps
                        // below, so it exists even if a later step fails.
                        SaveOracleDeficiencyId(stmt, sr.RequestId, dr.DefId);
                        // Finished deficiencies are tied to their work order, through
                        // LinkWorkOrder with the newer API or the PerformWOLinkToSRGet call
                        // otherwise, and get Resolution Patrol.
                        if (dr.Finished)
                        {
                            if (Properties.Settings.Default.NewCityWorks)
                                LinkWorkOrder(sr.RequestId, dr.WorkOrderId);
                            else
                            {
                                string bRet = WebService.PerformWOLinkToSRGet(string.Format("LinkSR_WO?WorkorderID={0}&RequestID={1}", dr.WorkOrderId, sr.RequestId));
                                messLog.Flush("CheckForDeficiencies() Link RequestId {1} WO {2} Result: {0}", bRet == null ? "null" : bRet, sr.RequestId, dr.WorkOrderId);
                            }

                            if (SetValue(stmt, sr.RequestId, "Resolution", "Patrol") == false)
                                messLog.Flush("CheckForDeficiencies() Failed setting Resolution Id {0}", sr.RequestId);
                            
                        }

                        // ProbAddress always goes to the database directly, while ProbLocation
                        // follows the NewCityWorks setting through SetValue.
                        if (SetDBValue(stmt, sr.RequestId, "ProbAddress", dr.ProbLocation) == false)
                            messLog.Flush("CheckForDeficienices() Failed setting ProbAddress Id {0}", sr.RequestId);

                        if (SetValue(stmt, sr.RequestId, "ProbLocation", dr.ProbLocation) == false)
                            messLog.Flush("CheckForDeficienices() Failed setting ProbLocation Id {0}", sr.RequestId);

                        string details = dr.Details;
                        // Details of three characters or fewer are not posted as a comment; longer
                        // text has line breaks turned into '|'. The newer API takes the comment as
                        // an activity with ActivityType 1 and the request id as ActivitySid.
                        if (details.Length > 3)
                        {
                            string comments = details.Replace("\r\n", "|");
                            string cmd;
                            string jsonP;
                            if (Properties.Settings.Default.NewCityWorks)
                            {
                                jsonP = JsonConvert.SerializeObject(new CommentDataNew
                                    {
                                        ActivitySid = sr.RequestId,
                                        ActivityType = 1,
                                        Comments = comments
                                    });

                                cmd = string.Format("AMS/Comment/Add?data={0}&token={1}", Uri.EscapeDataString(jsonP), WebService.Token);
                            }
                            else
                            {
                                jsonP = JsonConvert.SerializeObject(new CommentData
                                    {
                                        RequestId = sr.RequestId,
                                        Comments = comments
                                    });

                                cmd = string.Format("AMS/ServiceRequest/AddComments?data={0}&token={1}", Uri.EscapeDataString(jsonP), WebService.Token);
                            }

                            APIResponse apir2 = WebService.PerformCWGet(cmd);
                            if (apir2.Status != APIResponse.ResponseOK)
                                messLog.Flush("CheckForDeficiencies() AMS/AddComments Status: {0} Mess: {1}", apir2.Status, apir2.Message);
                            else
                                messLog.Flush("CheckForDeficiencies() AMS/AddComments Success RequestId: {0} Comment: {1}", sr.RequestId, details);
                        }

                        // Only the newly created request is posted, so OBRAZO starts tracking it;
                        // failures of the optional steps above do not prevent this.
                        string jsonValues = JsonConvert.SerializeObject(updates.ToArray());
                        SRResponse apir3 = (SRResponse)WebService.JsonPostOBRAZO<SRResponse>("api/SRCreate", jsonValues);
                        if (apir3.Status != APIResponse.ResponseOK)
                            messLog.Flush("CheckForDeficienies() api/SRCreate Status: {0} Mess: {1}", apir3.Status, apir3.Message);
                        else
                        {
                            bNouns = true;
                            messLog.Flush("CheckForDeficienies() new ServiceRequest id {0}", sr.RequestId);
                        }
                    }
                    else
                        messLog.Flush("CheckForDeficienies() ServiceRequest/create Status: {0} Mess: {1}", apir.Status, apir.Message);
                }
            }
            catch (Exception ex)
            {
                messLog.Flush("CheckForDeficienies() Excp: {0}", ex.Message);
            }
            finally
            {
                stmt.Close();
            }

            return bNouns;
        }

        /// <summary>
        /// Writes comments entered on the OBRAZO side into the AMS system: each pending comment has
        /// '|' turned back into line breaks, the reverse of CheckCommentChange, and is added
        /// through the API. Ids of successful adds are posted to api/SRResetComment; the result is
        /// true only when that post succeeds, and DoWork does not use it.
        /// </summary>
        private bool CheckForNewComments()
        {
            bool bNouns = false;
            try
            {
                CommentData[] cmts = WebService.PerformOBRAZOGet<CommentData[]>("api/SRComment");

                if (cmts == null)
                    messLog.Flush("CheckForNewComments() nothing yet");
                else
                {
                    List<int> ids = new List<int>();
                    foreach (CommentData c in cmts)
                    {
                        string comments = c.Comments.Replace("|", "\r\n");
                        string cmd, jsonValues;
                        if (Properties.Settings.Default.NewCityWorks)
                        {
                            jsonValues = JsonConvert.SerializeObject(new CommentDataNew
                                {
                                    ActivitySid = c.RequestId,
                                    ActivityType = 1,
                                    Comments = comments
                                });
                            cmd = string.Format("AMS/Comment/Add?data={0}&token={1}", Uri.EscapeDataString(jsonValues), WebService.Token);

                        }
                        else
                        {
                            // In the old format the received object itself is sent, with its
                            // Comments replaced by the converted text.
                            c.Comments = comments;
                            jsonValues = JsonConvert.SerializeObject(c);
                            cmd = string.Format("AMS/ServiceRequest/AddComments?data={0}&token={1}", Uri.EscapeDataString(jsonValues), WebService.Token);
                        }
                        APIResponse apir = WebService.PerformCWGet(cmd);
                        // A failed add is logged and its id left out of the reset list.
                        if (apir.Status == APIResponse.ResponseOK)
                            ids.Add(c.RequestId);
                        else
                            messLog.Flush("CheckForNewComments() ServiceRequest/AddComments Status: {0} Mess: {1}", apir.Status, apir.Message);
                    }

                    if (ids.Count > 0)
                    {
                        string jsonData = JsonConvert.SerializeObject(ids);
                        messLog.Flush("SRComment post json {0}", jsonData);
                        SRResponse apir = (SRResponse)WebService.JsonPostOBRAZO<SRResponse>("api/SRResetComment", jsonData);
                        if (apir.Status != APIResponse.ResponseOK)
                            messLog.Flush("CheckForComments() api/SRResetComment post Status: {0} Mess: {1}", apir.Status, apir.Message);
                        else
                        {                            
                            bNouns = true;
                            messLog.Flush("CheckForComments() complete");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                messLog.Flush("CheckForComments() Excp: {0}", ex.Message);
            }
            return bNouns;
        }

        /// <summary>
        /// Posts a batch of tracked entries to api/SRChange and applies each returned change:
        /// ProbLocation through SetValue, then, only if that worked, ProbAddress in the database,
        /// the point through MoveXY, and the cached X, Y and location. The cache is updated even
        /// when ProbAddress or the move fails.
        /// </summary>
        private void SendChanges(List<StatusData> sendList)
        {
            SqlStmt stmt = new SqlStmt("MainConn");
            stmt.Mess = messLog;
            try
            {
                string jsonValues = JsonConvert.SerializeObject(sendList.ToArray());
                List<ChangeData> chList = null;
                // A failure of the post itself is logged separately and leaves chList null, so
                // nothing is applied.
                try
                {
                    chList = WebService.JsonPostOBRAZO<List<ChangeData>>("api/SRChange", jsonValues);
                }
                catch (Exception ex)
                {
                    messLog.Flush("SRChange Excp: {0}", ex.Message);
                }

                if (chList != null)
                {
                    foreach (ChangeData stchg in chList)
                    {
                        if (SetValue(stmt, stchg.RequestId, "ProbLocation", stchg.ProbLocation) == false)
                            messLog.Flush("SendChanges() Failed setting ProbLocation Id {0}", stchg.RequestId);
                        else
                        {
                            messLog.Flush("SendChanges() ProbAddress {0}", stchg.ProbLocation);
                            if (SetDBValue(stmt, stchg.RequestId, "ProbAddress", stchg.ProbLocation) == false)
                                messLog.Flush("SendChanges() Failed setting ProbAddress Id {0}", stchg.RequestId);
                            if (MoveXY(stchg) == false)
                                messLog.Flush("SendChanges() Failed moving XY Id {0}", stchg.RequestId);
                            
                            StatusData sd = statusData.Find(x => x.RequestId == stchg.RequestId);
                            if (sd != null)
                            {
                                sd.SRX = stchg.X;
                                sd.SRY = stchg.Y;
                                sd.ProbLocation = stchg.ProbLocation;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                messLog.Flush("SRChange2 Excp: {0}", ex.Message);
            }
            finally
            {
                stmt.Close();
            }
        }

        /// <summary>
        /// Sends every tracked entry to SendChanges in batches of 50, with a final partial batch;
        /// SendChanges catches its own errors, so one bad batch does not stop the rest. It returns
        /// false in every case.
        /// </summary>
        private bool CheckForRCALocationChanges()
        {
            bool bNouns = false;

            try
            {
                if (statusData != null)
                {
                    List<StatusData> sendList = new List<StatusData>();
                    foreach (StatusData sd in statusData)
                    {
                        sendList.Add(sd);
                        if (sendList.Count >= 50)
                        {
                            SendChanges(sendList);
                            sendList.Clear();
                        }
                    }
                    if (sendList.Count > 0)
                        SendChanges(sendList);
                }
            }
            catch (Exception ex)
            {
                messLog.Flush("CheckForRCALocationChanges() Excp: {0}", ex.Message);
            }

            return bNouns;
        }

        /// <summary>
        /// Returns the DestSid of the first activity link from the request whose DestType is 4, or
        /// -1 when there is none or the lookup fails. The ActivityType 3 and DestType 4 values
        /// match the SourceType and DestType that LinkWorkOrder writes, so CheckForClose uses this
        /// to avoid adding a second link.
        /// </summary>
        private long CheckIfAlreadyLinked(int requestId)
        {
            long workOrderSid = -1;
            try
            {
                ActivityLinkSearch als = new ActivityLinkSearch()
                {
                    ActivitySids = new List<long>(),
                    ActivityType = 3
                };
                als.ActivitySids.Add(requestId);
                string jsonIds = JsonConvert.SerializeObject(als, Newtonsoft.Json.Formatting.None);
                APIResponse apir = WebService.PerformCWGet(string.Format("General/ActivityLink/ByActivitySids?data={0}&token={1}", Uri.EscapeDataString(jsonIds), WebService.Token));
                if (apir.Status == APIResponse.ResponseOK)
                {
                    foreach (ActivityLink al in apir.Value.ToObject<ActivityLink[]>())
                    {
                        if (al.DestType == 4)
                        {
                            workOrderSid = al.DestSid;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                messLog.Flush("CheckIfAlreadyLinked Excp: {0}", ex.Message);
            }

            return workOrderSid;
        }

        /// <summary>
        /// Resolves a work-order id to its WorkOrderSId through AMS/WorkOrder/ByIds, taking the
        /// first match, and then adds an activity link from the request to it. If the lookup fails
        /// or finds nothing, workOrderSid stays -1 and no link is attempted; each step logs its own
        /// exceptions.
        /// </summary>
        private void LinkWorkOrder(int requestId, string workOrderId)
        {
            long workOrderSid = -1;

            try
            {
                WorkOrderIdList woIds = new WorkOrderIdList();
                woIds.WorkOrderIds.Add(workOrderId);
                string jsonIds = JsonConvert.SerializeObject(woIds, Newtonsoft.Json.Formatting.None);

                messLog.Flush("LinkWorkOrder() searching {0}", jsonIds);
                APIResponse apir = WebService.PerformCWGet(string.Format("AMS/WorkOrder/ByIds?data={0}&token={1}", Uri.EscapeDataString(jsonIds), WebService.Token));
                if (apir.Status == APIResponse.ResponseOK)
                {
                    WorkOrder[] wo = apir.Value.ToObject<WorkOrder[]>();
                    messLog.Flush("LinkWorkOrder() found wo's {0}", wo.Length);
                    if (wo.Length > 0)
                        workOrderSid = wo[0].WorkOrderSId;
                }
            }
            catch (Exception ex)
            {
                messLog.Flush("LinkWorkOrder Excp: {0}", ex.Message);
            }

            if (workOrderSid >= 0)
            {
                try
                {
                    string jsonList = JsonConvert.SerializeObject(new ActivityLink()
                    {
                        SourceSid = requestId,
                        SourceType = 3,
                        LinkType = 2,
                        DestSid = workOrderSid,
                        DestType = 4
                    }, Newtonsoft.Json.Formatting.None);

                    APIResponse apir = WebService.PerformCWGet(string.Format("General/ActivityLink/Add?data={0}&token={1}", Uri.EscapeDataString(jsonList), WebService.Token));
                    if (apir.Status != APIResponse.ResponseOK)
                        messLog.Flush("LinkWorkOrder() Error Status: {0}", apir.Status);
                    else
                        messLog.Flush("LinkWorkOrder() SR {0} WO {1}", requestId, workOrderId);
                }
                catch (Exception ex)
                {
                    messLog.Flush("LinkWorkOrder() Excp: {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Fetches the requests OBRAZO wants closed from api/SRCloseReq, closes them in one
        /// AMS/ServiceRequest/Close call, then sets Resolution to Patrol on each and links its work
        /// order when no link exists yet, and finally acknowledges the ids back to api/SRCloseReq.
        /// If the close call fails, nothing is acknowledged. It returns true whenever no exception
        /// occurred, even when there was nothing to close.
        /// </summary>
        private bool CheckForClose()
        {
            bool bNouns = false;
            SqlStmt stmt = new SqlStmt("MainConn");
            stmt.Mess = messLog;
            try
            {
                // Current local time in ISO 8601 form with seven fractional digits and the UTC
                // offset, sent as the dt query value.
                string isoDate = DateTime.Now.ToString(@"yyyy-MM-ddTHH\:mm\:ss.fffffffzzz");
                ServiceRequest[] SRq = WebService.PerformOBRAZOGet<ServiceRequest[]>("api/SRCloseReq?dt=" + isoDate);
                if (SRq == null)
                    messLog.Flush("CheckForClose() nothing yet");
                else
                {
                    string jsonList;
                    string jsonList2;
                    // The newer Close call takes an object with a RequestIds list and the older
                    // one a bare array; the acknowledgement to OBRAZO is always the bare array.
                    if (Properties.Settings.Default.NewCityWorks)
                    {
                        RequestIdListInt idList = new RequestIdListInt();
                        List<int> ids = new List<int>();
                        foreach (ServiceRequest sr in SRq)
                        {
                            idList.RequestIds.Add(sr.RequestId);
                            ids.Add(sr.RequestId);
                        }
                        jsonList = JsonConvert.SerializeObject(idList, Newtonsoft.Json.Formatting.None);
                        jsonList2 = JsonConvert.SerializeObject(ids.ToArray());
                    }
                    else
                    {
                        List<int> ids = new List<int>();
                        foreach (ServiceRequest sr in SRq)
                            ids.Add(sr.RequestId);
                        jsonList = JsonConvert.SerializeObject(ids.ToArray());
                        jsonList2 = jsonList;
                    }
                    APIResponse apir = WebService.PerformCWGet(string.Format("AMS/ServiceRequest/Close?data={0}&token={1}", Uri.EscapeDataString(jsonList), WebService.Token));
                    if (apir.Status == APIResponse.ResponseOK)
                    {
                        foreach (ServiceRequest sr in SRq)
                        {
                            // The Resolution result is not checked here, unlike in
                            // CheckForDeficiencies.
                            SetValue(stmt, sr.RequestId, "Resolution", "Patrol");

                            if (Properties.Settings.Default.NewCityWorks)
                            {
                                if (CheckIfAlreadyLinked(sr.RequestId) == -1)
                                    LinkWorkOrder(sr.RequestId, sr.WorkOrderId);
                            }
                            else if (!stmt.DoSQLFormat("SELECT workorderid FROM azteca.requestworkorder WHERE requestid = {0}", sr.RequestId))
                            {
                                string bRet = WebService.PerformWOLinkToSRGet(string.Format("LinkSR_WO?WorkorderID={0}&RequestID={1}", sr.WorkOrderId, sr.RequestId));
                                messLog.Flush("CheckForClose() Link RequestId {1} WO {2} Result: {0}", bRet == null ? "null" : bRet, sr.RequestId, sr.WorkOrderId);
                            }
                        }

                        SRResponse apir2 = WebService.JsonPostOBRAZO<SRResponse>("api/SRCloseReq", jsonList2);
                        if (apir2.Status != APIResponse.ResponseOK)
                            messLog.Flush("CheckForClose() api/SRCloseReq Status: {0} Mess: {1}", apir2.Status, apir2.Message);
                    }
                    else
                        messLog.Flush("CheckForClose() ServiceRequest/Close Status: {0} Mess: {1}", apir.Status, apir.Message);
                }
                bNouns = true;
            }
            catch (Exception ex)
            {
                messLog.Flush("CheckForClose() Excp: {0}", ex.Message);
            }
            finally
            {
                stmt.Close();
            }
            return bNouns;
        }

        /// <summary>
        /// Maps a district code and work-order type to a template id string, the first of the
        /// district's pair for LONE_ROCK and the second otherwise; an unknown district gives an
        /// empty string.
        /// </summary>
        private string GetWOTemplateId(string district, int woType)
        {
            string woTemplateId = string.Empty;
            switch (district)
            {
                case CE:
                    if (woType == LONE_ROCK)
                        woTemplateId = "1944";
                    else
                        woTemplateId = "1945";
                    break;
                case NO:
                    if (woType == LONE_ROCK)
                        woTemplateId = "1831";
                    else
                        woTemplateId = "1832";
                    break;
                case SE:
                    if (woType == LONE_ROCK)
                        woTemplateId = "1839";
                    else
                        woTemplateId = "1840";
                    break;
                case SW:
                    if (woType == LONE_ROCK)
                        woTemplateId = "1846";
                    else
                        woTemplateId = "1847";
                    break;
            }

            return woTemplateId;
        }

        /// <summary>
        /// Maps a district code to its work-order category string, without consulting woType; an
        /// unknown district gives an empty string.
        /// </summary>
        private string GetWOCategory(string district, int woType)
        {
            string woCat = string.Empty;

            switch (district)
            {
                case CE: woCat = "RoadsC"; break;
                case NO: woCat = "RoadsN"; break;
                case SE: woCat = "RoadsSE"; break;
                case SW: woCat = "RoadsSW"; break;
            }

            return woCat;
        }

        /// <summary>
        /// Looks for an existing open work order for the request's day and district: it searches
        /// open orders by template, 1944 for LONE_ROCK and 1945 otherwise, then loads them in pages
        /// of 100 and checks each page in three passes. A match needs the district's category and,
        /// by pass, an actual start date, projected start date or actual finish date on the
        /// request's ProjStartDate day. The first match returns a new WORequest with the date part
        /// only and the found WorkOrderId; no match returns null.
        /// </summary>
        private WORequest FindPatrolWorkOrder(WORequest wr)
        {
            WORequest rv = null;

            string woCat = GetWOCategory(wr.District, wr.WOType);

            string jsonList;
            if (Properties.Settings.Default.NewCityWorks)
            {
                WOTemplateIdListNew wt = new WOTemplateIdListNew();
                if (wr.WOType == LONE_ROCK)
                    wt.WOTemplateId.Add("1944");
                else
                    wt.WOTemplateId.Add("1945");
                wt.Status.Add("OPEN");

                jsonList = JsonConvert.SerializeObject(wt, Newtonsoft.Json.Formatting.None);
            }
            else
            {
                WOTemplateIdList wt = new WOTemplateIdList();
                if (wr.WOType == LONE_ROCK)
                    wt.WOTemplateIds.Add("1944");
                else
                    wt.WOTemplateIds.Add("1945");
                wt.Status.Add("OPEN");

                jsonList = JsonConvert.SerializeObject(wt, Newtonsoft.Json.Formatting.None);
            }

            ValueList vl = WebService.PerformCWGet<ValueList>(string.Format("AMS/WorkOrder/Search?data={0}&token={1}", Uri.EscapeDataString(jsonList), WebService.Token));
            if (vl != null && vl.Status == APIResponse.ResponseOK)
            {
                messLog.Flush("Found openWO's {0}", vl.Value.Length);
                for (int ndx = 0; ndx < vl.Value.Length; ndx += 100)
                {
                    WorkOrderIdList wIds = new WorkOrderIdList();
                    // Page size is the remainder capped at 100, so 250 ids give pages of 100, 100
                    // and 50.
                    int max = vl.Value.Length - ndx;
                    if (max > 100)
                        max = 100;

                    messLog.Flush("openWO Ndx {0} of {1} max {2}", ndx, vl.Value.Length, max);
                    for (int ctr = ndx; ctr < ndx + max; ++ctr)
                        wIds.WorkOrderIds.Add(vl.Value[ctr]);

                    string jsonList2 = JsonConvert.SerializeObject(wIds, Newtonsoft.Json.Formatting.None);

                    messLog.Flush("searching {0}", jsonList2);
                    APIResponse apir2 = WebService.PerformCWGet(string.Format("AMS/WorkOrder/ByIds?data={0}&token={1}", Uri.EscapeDataString(jsonList2), WebService.Token));
                    string bitchen = "WO <>";
                    if (apir2.Status == APIResponse.ResponseOK)
                    {
                        WorkOrder[] wo2 = apir2.Value.ToObject<WorkOrder[]>();
                        messLog.Flush("got wo's {0}", wo2.Length);
                        bool bFound = false;

                        // Passes run over the whole page in order, so an actual-start match
                        // anywhere in it wins over a projected-start match earlier in the list.
                        // The break only leaves the foreach; the !bFound condition ends the
                        // passes.
                        for (int pass = 1; pass <= 3 && !bFound; ++pass)
                        {
                            foreach (WorkOrder wo in wo2)
                            {
                                if (wo.WOCategory == woCat)
                                {
                                    switch (pass)
                                    {
                                        case 1:
                                            bFound = wo.ActualStartDate.Date == wr.ProjStartDate.Date;
                                            break;
                                        case 2:
                                            bFound = wo.ProjStartDate.Date == wr.ProjStartDate.Date;
                                            break;
                                        case 3:
                                            bFound = wo.ActualFinishDate.Date == wr.ProjStartDate.Date;
                                            break;
                                    }
                                    if (bFound)
                                    {
                                        messLog.Flush("found wo {0} cat {1} pass {2}", wo.WorkOrderId, wo.WOCategory, pass);
                                        rv = new WORequest(wr.ProjStartDate.Date, wr.WOType, wr.District);
                                        rv.WorkOrderId = wo.WorkOrderId;
                                        break;
                                    }
                                    else if (pass == 3)
                                        bitchen += string.Format(" {0} {1},", wo.ProjStartDate.Date.ToString("yyyy-MM-dd"), wo.WorkOrderId);
                                }
                            }
                        }
                    }
                    // A match in one page stops the paging; otherwise the next page is loaded.
                    if (rv != null)
                        break;
                    else
                        messLog.Flush(bitchen);
                }
            }
            return rv;
        }       

        /// <summary>
        /// For each work-order request from api/WORequest, reuses a matching open work order found
        /// by FindPatrolWorkOrder or creates one, then posts all resolved pairs to api/WONew in one
        /// call. Requests with a blank district are skipped, and a failed create just leaves that
        /// request out of the post.
        /// </summary>
        private void CheckForWORequests()
        {
            try
            {
                WORequest[] wrList = WebService.PerformOBRAZOGet<WORequest[]>("api/WORequest");
                if (wrList != null)
                {
                    List<WORequest> workRequests = new List<WORequest>();                    
                    foreach (WORequest wr in wrList)
                    {
                        messLog.Flush("Searching Dt {0} Dist {1}", wr.ProjStartDate, wr.District);
                        if (wr.District.Length == 0)
                        {
                            messLog.Flush("CheckForRequests() District is blank!");
                            continue;
                        }

                        WORequest pWR = FindPatrolWorkOrder(wr);
                        if (pWR != null)
                            workRequests.Add(pWR);
                        else
                        {
                            List<NameValue> jsonList = new List<NameValue>();
                            // A new order gets the same template choice as the search, plus a
                            // fixed entity type and the district.
                            if (wr.WOType == LONE_ROCK)
                                jsonList.Add(new NameValue("WOTemplateId", "1944"));
                            else
                                jsonList.Add(new NameValue("WOTemplateId", "1945"));
                            jsonList.Add(new NameValue("EntityType", "TRPREGIONALROADSEGMENT"));
                            jsonList.Add(new NameValue("District", wr.District));
                            string jsonCreate = WebService.BuildJSON(jsonList);
                            messLog.Flush("CheckForWORequest() jsonCreate {0}", jsonCreate);
                            APIResponse apir = WebService.PerformCWGet(string.Format("AMS/WorkOrder/create?data={0}&token={1}", Uri.EscapeDataString(jsonCreate), WebService.Token));
                            if (apir.Status == APIResponse.ResponseOK)
                            {
                                List<WorkOrder> wo = apir.Value.ToObject<List<WorkOrder>>();
                                if (wo == null)
                                    messLog.Flush("woList is null");
                                else
                                {
                                    messLog.Flush("Found {0} WorkOrders 1st id: {1}", wo.Count, wo.Count > 0 ? wo[0].WorkOrderId : "unknown");
                                    // Only the first created order is used. It is then updated
                                    // with its category and with projected start, actual start and
                                    // actual finish all set to the request's day, the same fields
                                    // FindPatrolWorkOrder compares.
                                    if (wo.Count > 0)
                                    {
                                        WORequest r = new WORequest(wr.ProjStartDate, wr.WOType, wr.District);
                                        r.WorkOrderId = wo[0].WorkOrderId;
                                        workRequests.Add(r);
                                        messLog.Flush("Created new wid {0}", wo[0].WorkOrderId);
                                        jsonList.Clear();
                                        jsonList.Add(new NameValue("WorkOrderId", r.WorkOrderId));
                                        // WorkOrderSId is included only with the newer API.
                                        if (Properties.Settings.Default.NewCityWorks)
                                            jsonList.Add(new NameValue("WorkOrderSId", wo[0].WorkOrderSId));
                                        jsonList.Add(new NameValue("WOCategory", GetWOCategory(wr.District, wr.WOType)));
                                        jsonList.Add(new NameValue("ProjStartDate", wr.ProjStartDate.Date));
                                        jsonList.Add(new NameValue("ActualStartDate", wr.ProjStartDate.Date));
                                        jsonList.Add(new NameValue("ActualFinishDate", wr.ProjStartDate.Date));

                                        string jsonList2 = WebService.BuildJSON(jsonList);
                                        messLog.Flush("Workorder Update Json {0}", jsonList2);
                                        APIResponse rv = WebService.PerformCWGet(string.Format("AMS/WorkOrder/update?data={0}&token={1}", Uri.EscapeDataString(jsonList2), WebService.Token));
                                        // An update failure is only logged; the order has already
                                        // been added to workRequests.
                                        if (rv.Status != APIResponse.ResponseOK)
                                            messLog.Flush("Workorder udpate error {0}", rv.Message);

                                    }
                                }
                            }
                            else
                                messLog.Flush("CheckForWORequests() WorkOrder/create Status: {0} Mess: {1}", apir.Status, apir.Message);
                        }
                    }
                    if (workRequests.Count > 0)
                    {
                        string jsonValues = JsonConvert.SerializeObject(workRequests.ToArray());
                        
                        SRResponse apir3 = (SRResponse)WebService.JsonPostOBRAZO<SRResponse>("api/WONew", jsonValues);
                        if (apir3.Status != APIResponse.ResponseOK)
                            messLog.Flush("api/WONew returned error code {0}", apir3.Status);
                    }
                }
            }
            catch (Exception ex)
            {
                messLog.Flush("CheckForWORequestts() Excp: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Sets the logger for this object and WebService, then loads all employees and records,
        /// under the matching district code, the sid of each whose EmployeeId equals one of the
        /// four yard-user settings ignoring case. userDict is replaced on every call and stays
        /// empty if the call fails; a second employee matching the same setting makes Add throw,
        /// which is logged and leaves the entries added so far.
        /// </summary>
        public void RetrieveYardUsers(MessLog m)
        {
            messLog = m;
            WebService.messLog = m;
            try
            {
                userDict = new Dictionary<string, int>();
                APIResponse apir = WebService.PerformCWGet(string.Format("AMS/Employee/All?&token={0}", WebService.Token));
                if (apir.Status == APIResponse.ResponseOK)
                {
                    EmployeeBase[] ea = apir.Value.ToObject<EmployeeBase[]>();
                    foreach (EmployeeBase e in ea)
                    {
                        if (e.EmployeeId.Equals(Properties.Settings.Default.SEYUserName, StringComparison.CurrentCultureIgnoreCase))
                            userDict.Add(SE, e.EmployeeSid);
                        else if (e.EmployeeId.Equals(Properties.Settings.Default.SWYUserName, StringComparison.CurrentCultureIgnoreCase))
                            userDict.Add(SW, e.EmployeeSid);
                        else if (e.EmployeeId.Equals(Properties.Settings.Default.CYUserName, StringComparison.CurrentCultureIgnoreCase))
                            userDict.Add(CE, e.EmployeeSid);
                        else if (e.EmployeeId.Equals(Properties.Settings.Default.NYUserName, StringComparison.CurrentCultureIgnoreCase))
                            userDict.Add(NO, e.EmployeeSid);
                    }

                    foreach (KeyValuePair<string, int> kvp in userDict)
                        messLog.Flush("User Key {0} Value {1}", kvp.Key, kvp.Value);
                }
            }
            catch (Exception ex)
            {
                messLog.Flush("RetrieveYardUsers() Excp: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Runs one scheduling tick: it sets the logger, adds 5 to each counter and runs each task
        /// group whose counter has reached its interval setting, resetting that counter first.
        /// Groups run in a fixed order: images, service-request refresh with comment and location
        /// checks, deficiencies, work-order requests, new comments with location changes, and
        /// closures. With SRInterval 60, for example, the refresh runs on every twelfth call.
        /// </summary>
        public void DoWork(MessLog m)
        {
            messLog = m;
            WebService.messLog = m;

            IMTimer += 5;
            SRTimer += 5;
            CDTimer += 5;
            WOTimer += 5;
            CMTimer += 5;
            CLTimer += 5;
            // A status line is logged whenever CDTimer is a multiple of 30, checked before any
            // reset; with CDInterval 60 that happens at 30 and at 60, after which the counter
            // restarts from 0.
            if (CDTimer % 30 == 0)
                messLog.Flush("SRTimer {0} CDTimer {1} WOTimer {2} CMTimer {3} CLTimer {4}", SRTimer, CDTimer, WOTimer, CMTimer, CLTimer);
            if (IMTimer >= Properties.Settings.Default.IMInterval)
            {
                IMTimer = 0;
                messLog.Flush("In CheckForImages()");
                CheckForImages();
                messLog.Flush("Done CheckForImages()");
            }
            if (SRTimer >= Properties.Settings.Default.SRInterval)
            {
                SRTimer = 0;
                messLog.Flush("In CheckForServiceRequests()");
                // The refresh comes first so the comment and location checks work on the updated
                // statusData.
                CheckForServiceRequests();
                CheckCommentChange();
                CheckLocationChange();
                messLog.Flush("Done CheckForServiceRequests()");
            }
            if (CDTimer >= Properties.Settings.Default.CDInterval)
            {
                CDTimer = 0;
                messLog.Flush("In CheckForDeficiencies()");
                // Deficiencies are drained one per call, pausing 500 ms between them, until
                // CheckForDeficiencies returns false.
                while (CheckForDeficiencies())
                    System.Threading.Thread.Sleep(500);
            }
            if (WOTimer >= Properties.Settings.Default.WOInterval)
            {
                WOTimer = 0;
                messLog.Flush("In CheckForWORequests()");
                CheckForWORequests();
            }
            if (CMTimer >= Properties.Settings.Default.CMInterval)
            {
                CMTimer = 0;
                messLog.Flush("In CheckForNewComments()");
                CheckForNewComments();
                messLog.Flush("In CheckForRCAChanges()");
                CheckForRCALocationChanges();
            }

            if (CLTimer >= Properties.Settings.Default.CLInterval)
            {
                CLTimer = 0;
                messLog.Flush("In CheckForClose()");
                CheckForClose();
            }
        }

        /// <summary>
        /// Sets all six counters to 0, so each task waits a full interval before its next run.
        /// </summary>
        public void ResetTimers()
        {
            SRTimer = 0;
            CDTimer = 0;
            WOTimer = 0;
            CMTimer = 0;
            CLTimer = 0;
            IMTimer = 0;
        }
    }
}
