using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net;

using Evritor.UpgradeUtility;

namespace Evritor.CommonServices
{
    /// <summary>
    /// Plain HTTP calls to a device at the given IP, each sent with the process's default
    /// credentials.
    /// </summary>
    public class HttpManager
    {
        private DeviceStatus _deviceStatus { get; set; }

        /// <summary>
        /// To reset the instrument once after the fup file is uploaded
        /// http is sent to reset the instrument.
        /// </summary>
        /// <returns></returns>
        public bool ResetInstrument(string IPAddress)
        {

            try
            {
                // The response body is ignored. Any exception gives false, including the
                // WebException GetResponse throws on a non-success status.
                var url = "http://" + IPAddress + "/resetinstrument";
                HttpWebRequest resetRequest = (HttpWebRequest)WebRequest.Create(url);
                resetRequest.Credentials = CredentialCache.DefaultCredentials;
                var resetResponse = (HttpWebResponse)resetRequest.GetResponse();
                resetResponse.Close();
                return true;
            }
            catch (Exception exc)
            {

                return false;
            }
        }


        /// <summary>
        /// GetDeviceStatus - method to get the status of the device by sending "status?fmt=json" 
        /// </summary>
        /// <param name="IPAddress">IP address of the device</param>
        /// <returns></returns>
        public DeviceStatus GetDeviceStatus(string IPAddress)
        {
            try
            {
                // Cleared first so that a failed call returns null rather than an earlier result.
                _deviceStatus = null;
                HttpWebRequest getDeviceJsonStatusRequest = (HttpWebRequest)WebRequest.Create("http://" + IPAddress + "/status?fmt=json");
                getDeviceJsonStatusRequest.Credentials = CredentialCache.DefaultCredentials;
                using HttpWebResponse getDeviceJsonStatusResponse = (HttpWebResponse)getDeviceJsonStatusRequest.GetResponse();
                using StreamReader getDeviceJsonStatusResponseReader = new StreamReader(getDeviceJsonStatusResponse.GetResponseStream());
                string httpJsonResponse = getDeviceJsonStatusResponseReader.ReadToEnd();                
                // A body of JSON null also yields null, which callers treat the same as no answer.
                _deviceStatus = JsonConvert.DeserializeObject<DeviceStatus>(httpJsonResponse);
                getDeviceJsonStatusResponse.Close();
                getDeviceJsonStatusResponseReader.Close();
                return _deviceStatus;
            }
            catch (Exception exc)
            {
                LogManager.WriteMessage("Could not connect with the device to get the  status");

                return _deviceStatus;
            }
        }

        /// <summary>
        /// GetDeviceStatusWithAutoRetries - method to get the status of the device by sending "status?fmt=json" with Auto Retries
        /// </summary>
        /// <param name="IP_address">IP address of the device</param>
        /// <returns></returns>
        public DeviceStatus GetDeviceStatusWithAutoRetries(string IP_address)
        {
            // At most three back-to-back attempts with no pause. Each failed attempt also writes a
            // log line from GetDeviceStatus.
            DeviceStatus deviceStatus = null;

            // keep trying to connect until success or 3 attempts
            for (Int32 attempt = 0; attempt < 3; attempt++)
            {
                deviceStatus = this.GetDeviceStatus(IP_address);
                if (deviceStatus != null)
                {
                    break;
                }
            }

            return deviceStatus;
        }

        /// <summary>
        /// IsTheFirmwareBad - checks whether a particular part is bad in the firmware like boot/device/firmware
        /// </summary>
        /// <param name="upgradetype">part which needs to be checked if it is bad</param>
        /// <param name="ipAddress">ipaddress of the device</param>
        /// <returns></returns>
        public bool IsTheFirmwareBad(string upgradetype, string ipAddress)
        {

            // A device that does not answer counts as not bad, as does an upgradetype other than
            // boot, firmware or device.
            DeviceStatus deviceStatus = GetDeviceStatusWithAutoRetries(ipAddress);

            if (deviceStatus != null)
            {
                // Assumes the JSON held a version object. If it is absent, this member access
                // throws NullReferenceException, which is not caught here.
                if ((upgradetype == "boot") && (deviceStatus.version.boot == "bad"))
                {
                    return true;
                }
                else if ((upgradetype == "firmware") && (deviceStatus.version.firmware == "bad"))
                {
                    return true;
                }
                else if ((upgradetype == "device") && (deviceStatus.version.device == "bad"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// IsDeviceInFUPMode to check if the device is in fup mode or normal operating mode
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        public bool IsDeviceInFUPMode(string ipAddress)
        {
            DeviceStatus deviceStatus = GetDeviceStatusWithAutoRetries(ipAddress);

            // The mode is compared exactly and case-sensitively; a device that does not answer is
            // reported as not in FUP mode. The status object must be present in the JSON.
            if ((deviceStatus != null) && (deviceStatus.status.mode == "fup"))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// IsDeviceInConfigMode to check if the device is in config mode by means of Operator button press or Config mode
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        public bool IsDeviceInConfigMode(string ipAddress)
        {
            DeviceStatus deviceStatus = GetDeviceStatusWithAutoRetries(ipAddress);

            if ((deviceStatus != null) && (deviceStatus.status.mode == "config"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uploads the FUP (Firmware Upgrade Project) file "BOOT.fup" to the device
        /// </summary>
        /// <param name="IPAddress"> IPAddress of the device</param>
        /// <param name="filePath"> File path for the fup file</param>
        /// <returns></returns>
        public bool UploadBootFileToDevice(string IPAddress, string filePath)
        {
            // Builds the whole multipart body in memory first, so ContentLength is known before
            // the request stream opens. The entire file is held in memory.
            try
            {

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://" + IPAddress + "/upgrade/boot");
                string boundary = "***boundaryEvritor***";
                request.Method = "POST";
                request.ContentType = "multipart/form-data; boundary=" + boundary;
                request.KeepAlive = true;
                request.Credentials = CredentialCache.DefaultCredentials;


                using (MemoryStream memStream = new MemoryStream())
                {
                    // Write out the form data
                    StreamWriter writer = new StreamWriter(memStream);


                    // The body starts with a CRLF before the first delimiter, which multipart
                    // parsers skip as preamble. The parts are formid=0, then fmt=html, then the
                    // file part named firmware.
                    writer.Write("\r\n--" + boundary + "\r\n");
                    writer.Write("Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}", "formid", "0");

                    writer.Write("\r\n--" + boundary + "\r\n");
                    writer.Write("Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}", "fmt", "html");

                    // Write the file part header
                    writer.Write("\r\n--" + boundary + "\r\n");
                    writer.Write("Content-Disposition: form-data;" + "name=\"{0}\";" + "filename=\"{1}\"\r\n" + "Content-Type: {2}\r\n\r\n", "firmware", Path.GetFileName(filePath), "application/octet-stream");
                    // This flush is required because the file bytes go straight into memStream,
                    // bypassing the writer's buffer; otherwise the headers would land after the
                    // file data. A StreamWriter on a stream writes UTF-8 without a byte order
                    // mark, so no extra bytes precede the body.
                    writer.Flush();

                    // Read the file data and write  to request Memory Stream
                    using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        var buffer = new Byte[1024];
                        var bytesRead = 0;
                        if (fileStream != null)
                        {
                            while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                            {
                                memStream.Write(buffer, 0, bytesRead);
                            }

                            fileStream.Close();
                        }

                        // Write out the trailing boundary
                        writer.Write("\r\n--" + boundary + "--\r\n");
                        // The closing delimiter must be flushed before memStream.Length is read,
                        // or the length would leave it out.
                        writer.Flush();

                        // Set the http request body content length 
                        request.ContentLength = memStream.Length;

                        // Write the data out to the request object.
                        using (Stream requestStream = request.GetRequestStream())
                        {
                            // WriteTo copies the whole buffer whatever the position. A non-success
                            // status throws from GetResponse and ends in return false.
                            memStream.WriteTo(requestStream);
                            memStream.Close();
                            // Read Response from the server and do nothing with response.
                            request.GetResponse().Close();
                            if (fileStream != null)
                            {
                                fileStream.Close();
                            }
                            return true;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                return false;
            }
        }
    }
}
