using System;
using Evritor.UpgradeUtility;
using System.Text.RegularExpressions;
using System.Net;
using System.IO;
using Newtonsoft.Json;

namespace Evritor.DeviceDiscovery
{
    public class HTTPservice
    {
        private DeviceStatus _deviceStatus;
        /// <summary>
        /// Read the JSON data from the URL using HTTPService System.Net.WebRequest.
        /// </summary>
        /// <returns>an object</returns>
        public DeviceStatus GetDeviceStatus(string IPAddress)
        {
            try
            {
                // Cleared first so a failed request returns null rather than the previous device's
                // status.
                _deviceStatus = null;
                string URL = "http://" + IPAddress + "/status?fmt=json";
                var myWebRequest = HttpWebRequest.CreateHttp(URL);
                myWebRequest.Credentials = CredentialCache.DefaultCredentials;
                //To recieve the response
                using var response = (HttpWebResponse)myWebRequest.GetResponse();
                //To read the response and convert into string.
                using StreamReader reader = new StreamReader(response.GetResponseStream());
                string basicJson = reader.ReadToEnd();
                // Json.NET maps the reply onto DeviceStatus; members missing from the JSON stay
                // null.
                _deviceStatus = JsonConvert.DeserializeObject<DeviceStatus>(basicJson);
                response.Close();
                reader.Close();
                return _deviceStatus;
            }
            catch (Exception ex)
            {
                LogManager.WriteMessage("Could not connect with the device to get the  status.");
                return _deviceStatus;
            }
          
        }

        /// <summary>
        /// Read the strings from the url and get the host name.
        ///  Device-->my device using href retrieved string
        /// </summary>
        /// <param name="IPaddress"></param>
        /// <returns>ahostName string</returns>
        public string ReadUrlStringAndGetHostName(string IPaddress)
        {
            string url = "http://" + IPaddress;
            string result = string.Empty;
            try
            {             
                var myWebRequest = HttpWebRequest.CreateHttp(url);
                myWebRequest.Credentials = CredentialCache.DefaultCredentials;
                //To recieve the response
                using var response = (HttpWebResponse)myWebRequest.GetResponse();
                //To read the response and convert into string.
                using StreamReader reader = new StreamReader(response.GetResponseStream());
                string htmlString = reader.ReadToEnd();
                //Get href attribute string
                string pattern = "href=\"(.*)\"";
                // Only the first href on the page is used; the greedy group runs to the last
                // double quote on that line.
                Match match = Regex.Match(htmlString, pattern);
                if (match.Success)
                {
                    // Drops the first seven characters of the link; a value shorter than seven
                    // throws, and the catch returns an empty string. Example: abcdefghost becomes
                    // host.
                    result = match.Groups[1].Value.Remove(0, 7);
                }
                response.Close();
                reader.Close();
                // No match returns an empty string, which the caller treats as a failed attempt.
                return result;
            }
            catch (Exception ex)
            {
               return string.Empty;
            }          
        }

    }

}
