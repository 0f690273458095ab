/*
 * Keeps the bindable state of a network scan form. That state covers a start and end address split
 * into text fields, a timeout, found-device counts, and progress text and values for three scan
 * stages. It also holds the enabled state of the scan, stop and other controls. The address
 * setters clamp large numbers, and fields 1 and 2 copy into fields 5 and 6. WPF reads the
 * IDataErrorInfo indexer for each field; bad input turns ScanEnableDisable off, and
 * EnableDisableScanButton turns it on once all fields agree. Fields 1 and 2 need parseable numbers
 * before fields 5 and 6 fill, and scanning needs all eight.
 */
using Evritor.FirmwareManagementTool.Frameworks;
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;


namespace Evritor.FirmwareManagementTool.Model
{
    public class NetworkScanInfo : NotificationObject, IDataErrorInfo
    {

        private string _startIPAddressField1 = String.Empty;
        public string StartIPAddressField1
        {
            get
            {

                return _startIPAddressField1;
            }
            set
            {
                // The raw text is stored first, so non-digit text stays in the field until the
                // indexer clears it.
                _startIPAddressField1 = value;

                try
                {
                    // Int32.Parse throws on empty, non-digit or out-of-range text, and the catch
                    // skips both the clamp and the copy, so field 5 keeps its earlier value.
                    // Example: "300" becomes "255" and field 5 gets "255". "abc" leaves field 5
                    // unchanged. "-5" parses, is not clamped, and is copied.
                    if (Int32.Parse(_startIPAddressField1) > 255)
                    {
                        _startIPAddressField1 = "255";
                    }
                    // The copy happens after the clamp, so this setter never gives field 5 more
                    // than 255.
                    this.StartIPAddressField5 = _startIPAddressField1;
                }
                catch (Exception)
                {
                }

                // Notify runs even when parsing failed or the value did not change.
                Notify("StartIPAddressField1");
            }
        }
        private string _startIPAddressField2 = String.Empty;
        public string StartIPAddressField2
        {
            get
            {
                return _startIPAddressField2;
            }
            set
            {
                _startIPAddressField2 = value;
                try
                {
                    if (Int32.Parse(_startIPAddressField2) > 255)
                    {
                        _startIPAddressField2 = "255";
                    }
                    // Same steps as field 1: only text that parses reaches field 6, clamped to
                    // 255.
                    this.StartIPAddressField6 = _startIPAddressField2;
                }
                catch (Exception)
                {
                }
                Notify("StartIPAddressField2");
            }
        }

        private string _startIPAddressField3 = String.Empty;
        public string StartIPAddressField3
        {
            get
            {

                return _startIPAddressField3;
            }
            set
            {

                _startIPAddressField3 = value;
                try
                {
                    // Field 3 is clamped like field 1 but copied nowhere; the indexer checks it
                    // against field 7 as its end value.
                    if (Int32.Parse(_startIPAddressField3) > 255)
                    {
                        _startIPAddressField3 = "255";
                    }
                }
                catch (Exception)
                {
                }
                Notify("StartIPAddressField3");
            }
        }

        private string _startIPAddressField4 = String.Empty;
        public string StartIPAddressField4
        {
            get
            {

                return _startIPAddressField4;
            }
            set
            {
                _startIPAddressField4 = value;

                try
                {
                    // The limit here is 254, not 255, so "255" becomes "254".
                    if (Int32.Parse(_startIPAddressField4) > 254)
                    {
                        _startIPAddressField4 = "254";
                    }

                }
                catch (Exception)
                {
                }

                Notify("StartIPAddressField4");
            }
        }
        private string _startIPAddressField5 = String.Empty;
        public string StartIPAddressField5
        {
            get
            {

                return _startIPAddressField5;
            }
            set
            {
                // Field 5 has no check of its own: it is filled from field 1's setter, and the
                // indexer has no branch for it.
                _startIPAddressField5 = value;
                Notify("StartIPAddressField5");
            }
        }
        private string _startIPAddressField6 = String.Empty;
        public string StartIPAddressField6
        {
            get
            {

                return _startIPAddressField6;
            }
            set
            {
                // Filled from field 2's setter, with no validation of its own.
                _startIPAddressField6 = value;
                Notify("StartIPAddressField6");
            }
        }
        private string _startIPAddressField7 = String.Empty;
        public string StartIPAddressField7
        {
            get
            {
                return _startIPAddressField7;
            }
            set
            {
                _startIPAddressField7 = value;
                try
                {
                    // Field 7 is the end value for field 3. It is clamped to 255 here, and the
                    // indexer reports an error when it is below field 3.
                    if (Int32.Parse(_startIPAddressField7) > 255)
                    {
                        _startIPAddressField7 = "255";
                    }
                }
                catch (Exception)
                {
                }
                Notify("StartIPAddressField7");
            }
        }
        /// <summary>
        /// Field 8 is the end value for field 4. It starts at "254" and its setter does not clamp;
        /// the indexer's field 8 branch lowers values above 254.
        /// </summary>
        private string _startIPAddressField8 = "254";
        public string StartIPAddressField8
        {
            get
            {

                return _startIPAddressField8;
            }
            set
            {
                _startIPAddressField8 = value;
                Notify("StartIPAddressField8");
            }
        }
        /// <summary>
        /// The timeout is text in milliseconds and defaults to "500", the smallest value the
        /// indexer and EnableDisableScanButton accept.
        /// </summary>
        private string _timeOut = "500";
        public string TimeOut
        {
            get
            {
                return _timeOut;
            }
            set
            {
                _timeOut = value;
                Notify("TimeOut");
            }
        }
        /// <summary>
        /// The three counts are text starting at "0", and each setter notifies on every assignment.
        /// </summary>
        private string _reachableDevices = "0";
        public string ReachableDevices
        {
            get { return _reachableDevices; }
            set
            {
                _reachableDevices = value;
                Notify("ReachableDevices");
            }
        }
        private string _reachableModbusDevices = "0";
        public string ReachableModbusDevices
        {
            get { return _reachableModbusDevices; }
            set
            {
                _reachableModbusDevices = value;
                Notify("ReachableModbusDevices");
            }
        }
        private string _reachableEvritorDevices = "0";
        public string ReachableEvritorDevices
        {
            get { return _reachableEvritorDevices; }
            set
            {
                _reachableEvritorDevices = value;
                Notify("ReachableEvritorDevices");
            }
        }
        /// <summary>
        /// WPF calls this indexer per validated binding, and it has side effects. It sets
        /// ScanEnableDisable and may rewrite the property by clearing or clamping it. That rewrite
        /// raises Notify, which can run this indexer again. Any exception, such as Convert.ToInt32
        /// on empty or oversized text, turns scan off and is reported as no error.
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                try
                {
                    // Each branch reads its property through the getter, so it checks the value
                    // the setter may already have clamped.
                    string returnValue = String.Empty;

                    if (propertyName == "StartIPAddressField1")
                    {
                        string startIPAddressField1 = this.StartIPAddressField1;
                        // With an empty field, EnableDisableScanButton cannot turn scan back on,
                        // because it needs all eight fields non-empty.
                        if (string.IsNullOrEmpty(startIPAddressField1))
                        {
                            ScanEnableDisable = false;
                        }
                        else if (System.Text.RegularExpressions.Regex.IsMatch(startIPAddressField1, "^[0-9]*$") == false)
                        {
                            ScanEnableDisable = false;
                            // Clearing goes through the setter, whose parse then fails, so field 5
                            // keeps its last copied value.
                            this.StartIPAddressField1 = string.Empty;
                        }
                        else if (Convert.ToInt32(startIPAddressField1) < 0)
                        {
                            ScanEnableDisable = false;
                        }
                        EnableDisableScanButton();
                        // Every path for fields 1 and 2 returns empty text, so problems in these
                        // fields show only as a disabled scan.
                        return (returnValue);
                    }
                    else if (propertyName == "StartIPAddressField2")
                    {
                        string startIPAddressField2 = this.StartIPAddressField2;
                        if (string.IsNullOrEmpty(startIPAddressField2))
                        {
                            ScanEnableDisable = false;
                        }
                        else if (System.Text.RegularExpressions.Regex.IsMatch(startIPAddressField2, "^[0-9]*$") == false)
                        {
                            ScanEnableDisable = false;
                            // As with field 1, clearing field 2 leaves field 6 holding its last
                            // copied value.
                            this.StartIPAddressField2 = string.Empty;
                        }
                        else if (Convert.ToInt32(startIPAddressField2) < 0)
                        {
                            ScanEnableDisable = false;
                        }
                        EnableDisableScanButton();
                        return (returnValue);
                    }
                    else if (propertyName == "StartIPAddressField3")
                    {
                        string startIPAddressField3 = this.StartIPAddressField3;
                        // An empty or non-digit field 3 leaves this chain without calling
                        // EnableDisableScanButton and ends at the indexer's final empty return.
                        if (string.IsNullOrEmpty(startIPAddressField3))
                        {
                            ScanEnableDisable = false;
                        }
                        else if (System.Text.RegularExpressions.Regex.IsMatch(startIPAddressField3, "^[0-9]*$") == false)
                        {
                            this.StartIPAddressField3 = string.Empty;
                            ScanEnableDisable = false;
                        }
                        else
                        {

                            int iStartIPAddressField = Convert.ToInt32(startIPAddressField3);
                            if (iStartIPAddressField < 0)
                            {
                                ScanEnableDisable = false;
                            }
                            // Convert.ToInt32 throws on an empty field 7 and lands in the outer
                            // catch. An empty end value therefore turns scan off with no error
                            // text.
                            int endIPAddressField = Convert.ToInt32(this.StartIPAddressField7);
                            // Zero skips the range check. A start above the end returns the range
                            // error; any other value reaches EnableDisableScanButton.
                            if (iStartIPAddressField > 0)
                            {
                                // Example: start "10" with end "5" returns the error. "10" with
                                // "10" falls through to EnableDisableScanButton, which accepts
                                // equal values.
                                if (iStartIPAddressField > endIPAddressField)
                                {
                                    this.ScanEnableDisable = false;
                                    return "Start range should be less than end range";
                                }
                                else if (iStartIPAddressField < endIPAddressField)
                                {
                                    EnableDisableScanButton();
                                    return String.Empty;
                                }
                            }
                            EnableDisableScanButton();
                            return (returnValue);
                        }
                    }
                    else if (propertyName == "StartIPAddressField4")
                    {

                        string startIPAddressField4 = this.StartIPAddressField4;
                        if (string.IsNullOrEmpty(startIPAddressField4))
                        {
                            ScanEnableDisable = false;
                        }
                        else if (System.Text.RegularExpressions.Regex.IsMatch(startIPAddressField4, "^[0-9]*$") == false)
                        {
                            ScanEnableDisable = false;
                            // Clearing field 4 runs its setter, which catches its own failed
                            // parse. EnableDisableScanButton then runs below but cannot enable
                            // scan with an empty field.
                            this.StartIPAddressField4 = string.Empty;
                        }
                        else
                        {
                            // Field 8 is parsed before field 4, so an empty or non-numeric field 8
                            // sends this branch to the outer catch.
                            int endIPAddressField4 = Convert.ToInt32(this.StartIPAddressField8);
                            int iStartIPAddressField4 = Convert.ToInt32(startIPAddressField4);
                            if (iStartIPAddressField4 > 0)
                            {
                                if (iStartIPAddressField4 > 254)
                                {
                                    this.StartIPAddressField4 = "254";
                                }

                                // Example: start "20" with end "10" returns the start-range error.
                                // "5" with "10" calls EnableDisableScanButton and returns empty.
                                // Equal values reach the call after this chain.
                                if (iStartIPAddressField4 > endIPAddressField4)
                                {
                                    this.ScanEnableDisable = false;
                                    return "Start range should be less than end range";
                                }
                                else if (iStartIPAddressField4 < endIPAddressField4)
                                {
                                    EnableDisableScanButton();
                                    return String.Empty;
                                }
                            }
                            else
                            {
                                // A zero start turns scan off here, but EnableDisableScanButton
                                // runs next and compares field 4 only with field 8. Scan is turned
                                // back on if its other conditions hold.
                                ScanEnableDisable = false;
                            }
                        }
                        EnableDisableScanButton();
                    }
                    else if (propertyName == "StartIPAddressField7")
                    {
                        string endIPAddressField3 = this.StartIPAddressField7;
                        if (string.IsNullOrEmpty(endIPAddressField3))
                        {
                            ScanEnableDisable = false;
                        }
                        else if (System.Text.RegularExpressions.Regex.IsMatch(endIPAddressField3, "^[0-9]*$") == false)
                        {
                            this.StartIPAddressField7 = string.Empty;
                            ScanEnableDisable = false;

                        }
                        else
                        {
                            int iEndIPAddressField3 = Convert.ToInt32(endIPAddressField3);
                            if (iEndIPAddressField3 < 0)
                            {
                                ScanEnableDisable = false;
                            }
                            // An empty or unparseable field 3 counts as 0 here, so any end value
                            // passes the comparison below.
                            string startIPAddressField = this.StartIPAddressField3;
                            int stIPAddressField = 0;
                            try
                            {
                                stIPAddressField = Convert.ToInt32(startIPAddressField);
                            }

                            catch (Exception)
                            {

                            }
                            // Example: end "5" with start "10" returns the end-range error; end
                            // "10" with start "10" passes.
                            if (iEndIPAddressField3 < stIPAddressField)
                            {
                                this.ScanEnableDisable = false;
                                return "End range  should be greater than start range ";

                            }
                            else
                            {
                                EnableDisableScanButton();
                            }
                        }
                    }

                    else if (propertyName == "StartIPAddressField8")
                    {

                        string endIPAddressField4 = this.StartIPAddressField8;
                        if (string.IsNullOrEmpty(endIPAddressField4))
                        {
                            ScanEnableDisable = false;
                        }
                        else if (System.Text.RegularExpressions.Regex.IsMatch(endIPAddressField4, "^[0-9]*$") == false)
                        {
                            ScanEnableDisable = false;
                            // Non-digit text in field 8 is reset to "0" rather than cleared.
                            // Unless field 4 is 0 or unparseable, the next check of field 8 then
                            // returns the end-range error.
                            this.StartIPAddressField8 = "0";

                        }
                        else
                        {
                            string startIPAddressField = this.StartIPAddressField4;
                            int stIPAddressField = 0;
                            try
                            {
                                stIPAddressField = Convert.ToInt32(startIPAddressField);
                            }

                            catch (Exception)
                            {

                            }
                            // The start value falls back to 0 on failure, but an overflowing field
                            // 8 still goes to the outer catch.
                            int iEndIPAddressField4 = Convert.ToInt32(endIPAddressField4);
                            if (iEndIPAddressField4 < stIPAddressField)
                            {
                                this.ScanEnableDisable = false;
                                return "End range  should be greater than start range ";

                            }
                            else
                            {
                                if (iEndIPAddressField4 > 254)
                                {
                                    // Clamping happens only after the range check passes. Example:
                                    // end "300" with start "10" passes, and field 8 becomes "254",
                                    // which raises Notify.
                                    this.StartIPAddressField8 = "254";
                                }
                                EnableDisableScanButton();
                                return (returnValue);
                            }
                        }
                    }
                    else if (propertyName == "TimeOut")
                    {
                        string sTimeOut = TimeOut;
                        if (String.IsNullOrEmpty(sTimeOut))
                        {
                            ScanEnableDisable = false;
                        }
                        else if (System.Text.RegularExpressions.Regex.IsMatch(sTimeOut, "^[0-9]*$") == false)
                        {
                            ScanEnableDisable = false;
                            // Non-digit text is reset to the default "500" rather than cleared.
                            this.TimeOut = "500";
                        }
                        else
                        {
                            int iTimeOut = Convert.ToInt32(sTimeOut);
                            // Example: "499" returns the error, while "500" passes and reaches
                            // EnableDisableScanButton, so 500 is the smallest timeout accepted.
                            if (iTimeOut < 500)
                            {
                                this.ScanEnableDisable = false;
                                return " Timeout  should be  greater than 500 ms";
                            }
                            else if (iTimeOut > 499)
                            {
                                EnableDisableScanButton();
                            }
                        }

                    }
                    // This return is reached by fields with no branch (5, 6 and the non-address
                    // properties) and by branches that did not return earlier. All of them report
                    // no error.
                    return String.Empty;
                }
                catch (Exception)
                {
                    ScanEnableDisable = false;
                    return String.Empty;
                }
            }
        }
        /// <summary>
        /// Sets scan on for any value up to 254, negative values included, and turns it off with a
        /// message above 254.
        /// </summary>
        private string ValidateForMaxSubnet(int value)
        {
            if (value > 254)
            {
                this.ScanEnableDisable = false;
                return "Maximum subnet mask allowed is 254 ";
            }
            else
            {
                this.ScanEnableDisable = true;
                return String.Empty;
            }
        }
        /// <summary>
        /// This only ever turns scan on, never off; turning it off is left to the indexer branches.
        /// It requires all eight fields non-empty, so fields 5 and 6 must already have been copied.
        /// Field 1 must also be above 0, the timeout at least 500, and start octets 3 and 4 no
        /// greater than end octets 7 and 8. Parse failures leave the current state unchanged.
        /// </summary>
        private void EnableDisableScanButton()
        {
            if (!string.IsNullOrEmpty(this.StartIPAddressField1) && !string.IsNullOrEmpty(this.StartIPAddressField2) && !string.IsNullOrEmpty(this.StartIPAddressField3) && !string.IsNullOrEmpty(this.StartIPAddressField4) && !string.IsNullOrEmpty(this.StartIPAddressField5) && !string.IsNullOrEmpty(this.StartIPAddressField6) && !string.IsNullOrEmpty(this.StartIPAddressField7) && !string.IsNullOrEmpty(this.StartIPAddressField8))
            {
                try
                {
                    // Example: field 1 "192", timeout "500", field 3 "1" with field 7 "1", and
                    // field 4 "10" with field 8 "254" turns scan on, provided fields 2, 5 and 6
                    // are non-empty.
                    if (Int32.Parse(this.StartIPAddressField1) > 0 && Int32.Parse(this.TimeOut) > 499
                        && Int32.Parse(this.StartIPAddressField3) <= Int32.Parse(this.StartIPAddressField7) && Int32.Parse(this.StartIPAddressField4) <= Int32.Parse(this.StartIPAddressField8))
                    {
                        this.ScanEnableDisable = true;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// There is no error for the object as a whole; all checks run per property through the
        /// indexer.
        /// </summary>
        public string Error { get { return null; } }
        /// <summary>
        /// The three progress texts start with their not-started messages; each setter stores any
        /// text and notifies.
        /// </summary>
        private string _progressPingInfo = "Ping mechanism scan not started.";
        public string ProgressPingInfo
        {
            get { return _progressPingInfo; }
            set
            {
                _progressPingInfo = value;
                Notify("ProgressPingInfo");
            }

        }
        private string _progressModbusInfo = "Modbus scan not started.";
        public string ProgressModbusInfo
        {
            get { return _progressModbusInfo; }
            set
            {
                _progressModbusInfo = value;
                Notify("ProgressModbusInfo");
            }

        }
        private string _progressEvritorDeviceInfo = "Evritor devices  scan not started.";
        public string ProgressEvritorDeviceInfo
        {
            get { return _progressEvritorDeviceInfo; }
            set
            {
                _progressEvritorDeviceInfo = value;
                Notify("ProgressEvritorDeviceInfo");
            }

        }

        /// <summary>
        /// Progress values are plain ints with no range check, and each setter notifies on every
        /// assignment.
        /// </summary>
        private int _progressValuePing;
        public int ProgressValuePing
        {
            get { return _progressValuePing; }
            set
            {
                _progressValuePing = value;
                Notify("ProgressValuePing");
            }
        }

        private int _progressValueModbusScan;
        public int ProgressValueModbusScan
        {
            get { return _progressValueModbusScan; }
            set
            {
                _progressValueModbusScan = value;
                Notify("ProgressValueModbusScan");
            }
        }

        private int _progressValueEvritorScan;
        public int ProgressValueEvritorScan
        {
            get { return _progressValueEvritorScan; }
            set
            {
                _progressValueEvritorScan = value;
                Notify("ProgressValueEvritorScan");
            }
        }

        private bool _isEnabled;
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                Notify("IsEnabled");
            }
        }

        public bool EnableControlsForScan
        {
            // The backing field is declared further down and starts true, so these controls start
            // enabled.
            get => _enableControlsForScan; set
            {
                _enableControlsForScan = value;
                Notify("EnableControlsForScan");
            }
        }

        private bool _isProgressBarDeterminate;
        public bool IsProgressBarDeterminate
        {
            get { return _isProgressBarDeterminate; }
            set
            {
                _isProgressBarDeterminate = value;
                Notify("IsProgressBarDeterminate");
            }
        }
        private string _scanStatusLogInfo = "Scan not started.";
        private bool _enableControlsForScan = true;

        public string ScanStatusLogInfo
        {
            get { return _scanStatusLogInfo; }
            set
            {
                _scanStatusLogInfo = value;
                Notify("ScanStatusLogInfo");
            }
        }
        /// <summary>
        /// Starts false, so scan stays off until EnableDisableScanButton or ValidateForMaxSubnet
        /// sets it true.
        /// </summary>
        private bool _scanEnableDisable;
        /// <summary>
        /// Unlike FirmwareOnlineUpdateInfo, these setters notify even when the value is unchanged.
        /// Every indexer branch that sets false therefore raises a notification each time it runs.
        /// </summary>
        public bool ScanEnableDisable
        {
            get { return _scanEnableDisable; }
            set
            {
                _scanEnableDisable = value;
                Notify("ScanEnableDisable");
            }
        }
        private bool _stopEnableDisable;
        public bool StopEnableDisable
        {
            get { return _stopEnableDisable; }
            set
            {
                _stopEnableDisable = value;
                Notify("StopEnableDisable");
            }
        }

    }
}
