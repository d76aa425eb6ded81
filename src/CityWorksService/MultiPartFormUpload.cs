/*
 * Builds a multipart/form-data POST body in memory from the named fields and the bytes of each
 * file, sends it with the given credentials and turns the JSON reply into an APIResponse. Any
 * exception from reading a file, the network or the JSON parsing is caught, and the method returns
 * a response with Status -2 and the exception's message instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using CityWorksAPI.Models;
using Newtonsoft.Json;

namespace CityWorksService
{
    /// <summary>
    /// Posts fields and files as multipart/form-data and reads the reply as an APIResponse.
    /// </summary>
    class MultiPartFormUpload
    {
        public APIResponse Upload(Uri uri, ICredentials credentials, NameValueCollection fields, List<FileInfo> files)
        {
            APIResponse ret = new APIResponse();
            try
            {
                // The boundary is ten dashes plus the current tick count in hex, so each upload
                // gets a new one.
                string boundary = "----------" + DateTime.Now.Ticks.ToString("x");
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                request.Method = "POST";
                request.ContentType = "multipart/form-data; boundary=" + boundary;
                request.Credentials = credentials;

                // The whole body, file contents included, is built in memory first so that
                // ContentLength can be set before the request stream is opened.
                using (MemoryStream body = new MemoryStream())
                {
                    foreach (string name in fields.AllKeys)
                        Write(body, string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n", boundary, name, fields[name]));
                    foreach (FileInfo file in files)
                    {
                        // Every file is sent under the same form name "file", with its own name as
                        // filename and a generic binary content type.
                        Write(body, string.Format("--{0}\r\nContent-Disposition: form-data; name=\"file\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n", boundary, file.Name));
                        byte[] data = File.ReadAllBytes(file.FullName);
                        body.Write(data, 0, data.Length);
                        // Each part's data must end with CRLF before the next boundary line.
                        Write(body, "\r\n");
                    }
                    // The closing boundary carries a trailing "--", which ends the multipart body.
                    Write(body, string.Format("--{0}--\r\n", boundary));

                    request.ContentLength = body.Length;
                    using (Stream post = request.GetRequestStream())
                        body.WriteTo(post);
                }

                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    ret = JsonConvert.DeserializeObject<APIResponse>(reader.ReadToEnd());
            }
            catch (Exception ex)
            {
                ret.Status = -2;
                ret.Message = ex.Message;
            }
            return ret;
        }

        private static void Write(Stream s, string text)
        {
            // Headers and field values are written as UTF-8, so non-ASCII names and values reach
            // the server in that encoding.
            byte[] b = Encoding.UTF8.GetBytes(text);
            s.Write(b, 0, b.Length);
        }
    }
}
