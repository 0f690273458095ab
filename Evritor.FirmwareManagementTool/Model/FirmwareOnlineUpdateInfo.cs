/*
 * Holds one bindable firmware update entry: device type, version, name, date, download link,
 * status text, whether to download it, whether it is already downloaded, and the local file path.
 * Each setter compares the new value with the stored one and calls Notify with the property's name
 * only when they differ. Assigning the same value twice therefore raises one notification.
 */
using Evritor.FirmwareManagementTool.Frameworks;

namespace Evritor.FirmwareManagementTool.Model
{
    public class FirmwareOnlineUpdateInfo : NotificationObject
    {
        private string deviceType;
        private string firmwareVersion;
        private bool downloadOptions;
        private string downloadStatus;
        private string date;
        private string downloadURL;
        private string name;
        /// <summary>
        /// This string starts empty, while the other strings start null; both bool fields start
        /// false.
        /// </summary>
        private string downloadedUpfFilePath = string.Empty;
        private bool alreadyDownloaded;
        public string DeviceType
        {
            get { return deviceType; }
            set
            {
                // String inequality compares text, so a different string object with the same text
                // raises no notification. The property name is passed to Notify as a literal, so
                // renaming a property also means changing this string.
                if (deviceType != value) { deviceType = value; Notify("DeviceType"); }
            }
        }
        public string FirmwareVersion
        {
            get { return firmwareVersion; }
            set
            {
                if (firmwareVersion != value) { firmwareVersion = value; Notify("FirmwareVersion"); }
            }
        }
        public bool DownloadOptions
        {
            get { return downloadOptions; }
            set
            {
                if (downloadOptions != value) { downloadOptions = value; Notify("DownloadOptions"); }
            }
        }

        public bool AlreadyDownloaded
        {
            get { return alreadyDownloaded; }
            set
            {
                if (alreadyDownloaded != value) { alreadyDownloaded = value; Notify("AlreadyDownloaded"); }
            }
        }

        public string DownloadedUpfFilePath
        {
            get { return downloadedUpfFilePath; }
            set { if (downloadedUpfFilePath != value) { downloadedUpfFilePath = value; Notify("DownloadedUpfFilePath"); } }
        }

        public string DownloadStatus
        {
            get { return downloadStatus; }
            set
            {
                if (downloadStatus != value) { downloadStatus = value; Notify("DownloadStatus"); }
            }
        }
        public string Date
        {
            get { return date; }
            set
            {
                if (date != value) { date = value; Notify("Date"); }
            }
        }
        public string DownloadURL
        {
            get { return downloadURL; }
            set
            {
                if (downloadURL != value) { downloadURL = value; Notify("DownloadURL"); }
            }
        }
        public string Name
        {
            get { return name; }
            set
            {
                if (name != value) { name = value; Notify("Name"); }
            }
        }
    }
}
