/*
 * Performs HTTP calls to JSON services and to a URL-signing service, and downloads files through
 * the URLs that service returns. GetAPIResponse and PostAPIResponse build an HttpWebRequest with a
 * two-minute limit, add caller headers, read the reply as UTF-8 and report the HTTP status through
 * an out parameter. On a WebException they read and log the error body, then return normally.
 * GetPreSignedURL builds a signing query, fetches it with GetAPIResponse and turns any non-OK
 * status into an empty string, which DownloadFileFromAmazon treats as no file to fetch.
 */
using AppLogger;
using DataModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;

namespace BusinessLogic
{
    public class APIHandler
    {
        public APIHandler()
        {

        }

        /// <summary>
        /// Returns the reply body, or the error body when the server sends a failure status, so
        /// callers must check StatusCode because HTTP errors do not throw. Exceptions other than
        /// WebException reach the caller, including UriFormatException from WebRequest.Create on a
        /// malformed URL.
        /// </summary>
        public string GetAPIResponse (string URL,List<KeyValuePair<string,String>> sysaRioHeaderList, out HttpStatusCode StatusCode)
        {
            string apiresult = string.Empty;
            StatusCode = HttpStatusCode.OK;
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(URL);
            httpWebRequest.Method = "GET";
            httpWebRequest.Accept = "application/json";
            // Both limits are 120000 ms, two minutes: Timeout bounds getting the response, and
            // ReadWriteTimeout bounds each stream read or write.
            httpWebRequest.Timeout = 120000;
            httpWebRequest.ReadWriteTimeout = 120000;
          
            // A null list means no extra headers; GetPreSignedURL passes null.
            if (sysaRioHeaderList != null)
            {
                foreach (var sysaRioHeader in sysaRioHeaderList)
                {
                    httpWebRequest.Headers.Add(sysaRioHeader.Key, sysaRioHeader.Value);
                }
            }
            try
            {

                using (var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    using (var streamReader = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.UTF8))
                    {
                        apiresult = streamReader.ReadToEnd();
                    }

                    StatusCode = httpWebResponse.StatusCode;
                }
            }


            
            catch(WebException wex)
            {
                try
                {
                    // GetResponse throws WebException for 4xx and 5xx replies with Response set,
                    // so the error body can still be read. When no reply arrives, as on a timeout,
                    // Response is null: the status becomes ServiceUnavailable (503), reading the
                    // stream throws, the inner catch logs that message and apiresult stays empty.
                    var response = (HttpWebResponse)wex.Response;
                    StatusCode = response?.StatusCode ?? HttpStatusCode.ServiceUnavailable;
                    using (var streamReader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    {
                        apiresult = streamReader.ReadToEnd();
                    }
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "Remote Communication", MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, apiresult, true, true);
                }
                catch (Exception ex)
                {
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "Remote Communication", MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, ex.Message, true, true);
                }

            }

            return apiresult;


        }

        /// <summary>
        /// Returns false only when a WebException is caught. Other exceptions reach the caller, as
        /// does any failure while opening or writing the request stream, because that happens
        /// before the try. responseText ends as the reply body, the error body, or the WebException
        /// message.
        /// </summary>
        public bool PostAPIResponse(string URL, object data,List<KeyValuePair<string, string>> sysaRioHeaderList, out HttpStatusCode StatusCode, out string responseText)
        {
            bool status = true;

            StatusCode = HttpStatusCode.OK;
            responseText = string.Empty;
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(URL);
            httpWebRequest.Method = "POST";        
            httpWebRequest.Accept = "application/json";
            httpWebRequest.Timeout = 120000;
            httpWebRequest.ReadWriteTimeout = 120000;
            foreach (var sysaRioHeader in sysaRioHeaderList)
            {
                httpWebRequest.Headers.Add(sysaRioHeader.Key, sysaRioHeader.Value);
            }
            var jsonstring = JsonConvert.SerializeObject(data);
            Byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(jsonstring);
            // The length is the UTF-8 byte count, not the character count: é is one character but
            // two bytes. HttpWebRequest needs it set before GetRequestStream is called.
            httpWebRequest.ContentLength = byteArray.Length;
            httpWebRequest.ContentType = "application/json";
            using (Stream stream = httpWebRequest.GetRequestStream())
            {
                stream.Write(byteArray, 0, byteArray.Length);
            }


            try
            {

                using (var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    using (var streamReader = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.UTF8))
                    {
                        responseText = streamReader.ReadToEnd();

                    }
                    StatusCode = httpWebResponse.StatusCode;
                }

                
            }

            catch (WebException wex)
            {
                status = false;
                try
                {
                    var response = (HttpWebResponse)wex.Response;
                    StatusCode = response?.StatusCode ?? HttpStatusCode.ServiceUnavailable;
                    // This stays the result only when no body can be read, such as when Response
                    // is null and the next line throws.
                    responseText = wex.Message;
                    using (var streamReader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    {
                        responseText = streamReader.ReadToEnd();
                    }
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "Remote Communication", MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, responseText, true, true);
                }
                catch (Exception ex)
                {
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "Remote Communication", MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, ex.Message, true, true);
                }
              
            }

            return status;

        }

        // Method to Download files from Cloud Server
        public static bool DownloadFileFromAmazon(string SignURL,string BucketName, string FolderName, string FileName, string FilePathtoDownload, DateTime LastWriteStamp)
        {
            bool bStatus = false;
            try
            {
             
           // The signing service's reply body is used directly as the download URL. An empty
           // string means it answered with a non-OK status, and the method then returns false
           // without logging.
           string SignedURL =  GetPreSignedURL(SignURL, BucketName, FolderName, FileName, "&contenttype=application/octet-stream&operation=download");
                if (SignedURL.Length > 0)
                {

                    using (WebClient client = new WebClient())
                    {
                        client.DownloadFile(SignedURL, FilePathtoDownload);
                    }
                    // The downloaded file's modified time is set to the caller's stamp rather than
                    // the moment of download.
                    System.IO.File.SetLastWriteTime(FilePathtoDownload, LastWriteStamp);
                    bStatus = true;

                }
                
            }
            
            catch (Exception ex)
            {
                bStatus = false;
                FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault(string.Empty), "Local Communication", MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, "Error Occured while processing the file " + FileName + " .Error : "+ex.Message);
            }
            return bStatus;
        }


        /// <summary>
        /// Every appended part starts with '&amp;', so URL must already contain a query string.
        /// Names are escaped with Uri.EscapeDataString, so 'a b.txt' becomes 'a%20b.txt' and a '/'
        /// in a folder name becomes '%2F'.
        /// </summary>
        public static string GetPreSignedURL(string URL, string BucketName, string FolderName, string FileName, string UploadOrDownload)
        {
            return GetPreSignedURL(URL+UploadOrDownload + "&bucket=" + Uri.EscapeDataString(BucketName) + "&foldername=" + Uri.EscapeDataString(FolderName) + "&filename=" + Uri.EscapeDataString(FileName));
        }


        public static string GetPreSignedURL(string URL)
        {
            
            APIHandler apihandler = new APIHandler();
            System.Net.HttpStatusCode StatusCode;
            string Result = apihandler.GetAPIResponse(URL,null, out StatusCode);

            if (StatusCode != HttpStatusCode.OK)
            {
                return string.Empty;
            }
            return Result;

        }

    }
}
