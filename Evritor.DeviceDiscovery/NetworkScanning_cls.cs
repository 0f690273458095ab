/*
 * Scans an IPv4 address range for devices in stages on background tasks and reports progress
 * through three events, one per stage. OnScanAction resets the counters, queues and progress
 * objects, then starts the ping task and the Evritor loop. OnModbusScanAction starts the Modbus
 * loop that links those two. CancelNetworkScanning, or the Evritor loop's own completion check,
 * ends them through the shared token. The stages share two Queue objects guarded by their SyncRoot
 * locks, plus flag and counter fields that more than one task sets. Events are raised on the
 * background threads, and each stage passes the same progress object every time, changed in place.
 */
using System;
using System.Collections;
using System.Threading;
using System.Threading.Tasks;
using System.Net.NetworkInformation;
using System.Security.Permissions;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using Evritor.UpgradeUtility;

namespace Evritor.DeviceDiscovery
{
    /// <summary>
    /// Raised by OnScanAction at start, by the ping task for each address, and on abort; the
    /// handler gets the same ScanPingInfoUpdate object every time.
    /// </summary>
    public delegate void UpdateNetworkScanningPingEventHandler(ScanPingInfoUpdate scaninfo);
    /// <summary>
    /// Raised by OnScanAction at start, by each Modbus probe, and by the Evritor loop once the
    /// whole scan completes.
    /// </summary>
    public delegate void UpdateNetworkScanningModbusEventHandler(ScanModbusInfoUpdate scaninfo);
    /// <summary>
    /// Raised by OnScanAction at start, for each host whose HTTP read returns a result, and at
    /// completion; hosts whose read fails raise nothing.
    /// </summary>
    public delegate void UpdateNetworkScanningEvritorDeviceInfoEventHandler(ScanEvritorDeviceInfoUpdate scaninfo);
    /// <summary>
    /// Three-stage scan. A ping task queues hosts that reply, the Modbus loop probes those on port
    /// 502 and queues the ones that accept, and the Evritor loop reads each of those over HTTP.
    /// Queue entries are never removed during a scan; each stage marks an entry handled instead.
    /// All three stages stop on one shared cancellation token.
    /// </summary>
    public class NetworkScanning
    {
        /// <summary>
        /// Inclusive bounds of the range as 32-bit values from GetIPaddressInInt; the ping loop
        /// runs from _startrange up to and including _endrange.
        /// </summary>
        private long _startrange = 0, _endrange = 0;

        /// <summary>
        /// Milliseconds, used both as the ping reply timeout and as the Modbus socket receive
        /// timeout.
        /// </summary>
        private int _timeout = 0;

        /// <summary>
        /// Hosts that answered ping in the current scan; copied into NoofDevicesFound.
        /// </summary>
        private int _noofreachabledevices;

        private bool _pingMechanismStopped;

        /// <summary>
        /// Set by the Modbus loop when pinging is over and every queued host has been probed; the
        /// Evritor loop cannot end the scan until it is true.
        /// </summary>
        private bool _modbusScanMechanismStopped;

        /// <summary>
        /// Running position of the address being pinged, used for the "Device n of total" text and
        /// the last-address check in PingDevice.
        /// </summary>
        private int _noOfDevicesScanned;

        /// <summary>
        /// Counts hosts that passed the Modbus probe, not all hosts probed; it feeds
        /// NoofModbusDevicesFound.
        /// </summary>
        private int _noOfModbusDevicesScanned;

        /// <summary>
        /// Counts hosts whose HTTP read returned a result; it feeds NoofEvritorDevicesFound.
        /// </summary>
        private int _noOfEvritorDevicesScanned;

        private int _totalNoOfDevicesToBeScanned;

        /// <summary>
        /// Set by the ping task after it queues a host and cleared by the Modbus loop after a
        /// probe; the loop walks its queue only while this is true.
        /// </summary>
        private bool _updateModbusScanOnPingQueueCollectionChangedFlag;

        /// <summary>
        /// Set by IsaModbusDevice after it queues a host and cleared by the Evritor loop after a
        /// read; the loop walks its queue only while this is true.
        /// </summary>
        private bool _updateEvritorDeviceScanOnModbusQueueCollectionChangedFlag;

        public event UpdateNetworkScanningPingEventHandler networkScanningPingInfoEvent;

        public event UpdateNetworkScanningEvritorDeviceInfoEventHandler networkScanningEvritorDeviceInfoEvent;

        public event UpdateNetworkScanningModbusEventHandler networkScanningModbusInfoEvent;

        /// <summary>
        /// Created once and reused by every scan; handlers that keep a progress object see it
        /// change with later events.
        /// </summary>
        public NetworkScanning()
        {
            _pingScaninfo = new ScanPingInfoUpdate();
            _modbusScanInfo = new ScanModbusInfoUpdate();
            _evritorDeviceScanInfo = new ScanEvritorDeviceInfoUpdate();
            _pingMechanismReachableDevicesCollection = new Queue();
            _modbusScanReachableDevicesCollection = new Queue();
        }
        /// Convert address into Integer
        public long GetIPaddressInInt(string addr)
        {
            // IPAddress.Parse throws FormatException on text that is not an address.
            byte[] bytes = IPAddress.Parse(addr).GetAddressBytes();
            return ((long)bytes[0] << 24) + ((long)bytes[1] << 16) + ((long)bytes[2] << 8) + bytes[3];
        }
        /// Convert Integer to IPAddress
        public string GetIPAddressInStr(long address)
        {
            return IPAddress.Parse(address.ToString()).ToString();
        }

        /// <summary>
        /// Start network Scanning
        /// </summary>
        /// <param name="ipaddressfrom">start IPAddress</param>
        /// <param name="ipaddressto">end IPAddress</param>
        /// <param name="timeOut">time out</param>
        public void OnScanAction(string ipaddressfrom, string ipaddressto, string timeOut)
        {
            //Convert Address into Integer           
            _startrange = GetIPaddressInInt(ipaddressfrom);
            _endrange = GetIPaddressInInt(ipaddressto);

            // Convert.ToInt32 throws on non-numeric text here, before the counters and queues are
            // reset or any task starts.
            _timeout = Convert.ToInt32(timeOut);

            // To update the value in progressbar.
            _noofreachabledevices = 0;
            _noOfDevicesScanned = 0;
            _noOfModbusDevicesScanned = 0;
            _noOfEvritorDevicesScanned = 0;
            // Clearing drops the previous scan's hosts along with their handled marks.
            _pingMechanismReachableDevicesCollection.Clear();
            _modbusScanReachableDevicesCollection.Clear();
            _modbusScanMechanismStopped = false;
            _pingMechanismStopped = false;
            if (_pingScaninfo != null)
            {
                _pingScaninfo.NoofDevicesFound = 0;
                _pingScaninfo.ScanStatus = string.Empty;
                _pingScaninfo.ProgressInfo = "Scan using Ping Mechanism Started...";
                _pingScaninfo.ProgressValue = 0;
                // Each of the three events is raised during this method, so a handler must be
                // attached to each one before it is called.
                networkScanningPingInfoEvent(_pingScaninfo);
            }
            if (_modbusScanInfo != null)
            {
                _modbusScanInfo.NoofModbusDevicesFound = 0;
                _modbusScanInfo.ScanStatus = string.Empty;
                _modbusScanInfo.ProgressInfo = "Modbus Scan Started...";
                _modbusScanInfo.ProgressValue = 0;
                networkScanningModbusInfoEvent(_modbusScanInfo);
            }
            if (_evritorDeviceScanInfo != null)
            {
                _evritorDeviceScanInfo.NoofEvritorDevicesFound = 0;
                _evritorDeviceScanInfo.ScanStatus = string.Empty;
                _evritorDeviceScanInfo.ProgressInfo = "Evritor Devices Scan using HTTP  Started...";
                _evritorDeviceScanInfo.ProgressValue = 0;
                _evritorDeviceScanInfo.deviceStatus = null;
                _evritorDeviceScanInfo.HostName = null;
                _evritorDeviceScanInfo.ipaddress = null;
                networkScanningEvritorDeviceInfoEvent(_evritorDeviceScanInfo);
            }
            // A fresh source for each scan; CancelNetworkScanning and all three loops use
            // whichever token the latest OnScanAction stored.
            _cancellationTokenSource = new System.Threading.CancellationTokenSource();
            _cancellationToken = _cancellationTokenSource.Token;
            // Because the token is passed to StartNew, the ping task does not run at all if the
            // token is already cancelled when it is scheduled.
            Task.Factory.StartNew(() => StartPingMechanismFromPingIPRange(_cancellationToken), _cancellationToken);
            // Only the ping and Evritor stages start here; OnModbusScanAction must be called
            // separately for hosts to reach the Evritor stage.
            ScanEvritorDevices();


        }

        private CancellationTokenSource _cancellationTokenSource;

        private CancellationToken _cancellationToken;

        public void CancelNetworkScanning()
        {
            // Throws NullReferenceException before the first OnScanAction. Cancelling stops
            // pinging at the next address with an Aborted event, and the polling loops on their
            // next pass, with no completion events.
            _cancellationTokenSource.Cancel();
        }

        private void StartPingMechanismFromPingIPRange(CancellationToken cancellationToken)
        {
            try
            {
                // An inverted range gives zero or less, so the loop does not run and the finally
                // block marks pinging as done.
                _totalNoOfDevicesToBeScanned = (int)(_endrange - _startrange + 1);


                //Loop through NO of Hosts and find for response by pinging the hosts
                for (long i = _startrange; i <= _endrange; i++)
                {
                    try
                    {
                        // Checked once per address, so a cancel takes effect only after the ping
                        // in progress returns.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            _pingScaninfo.ProgressInfo = "Scan using Ping Mechanism Aborted";
                            networkScanningPingInfoEvent(_pingScaninfo);
                            break;
                        }
                        string IPaddress = GetIPAddressInStr(i);
                        _noOfDevicesScanned = _noOfDevicesScanned + 1;
                        PingDevice(IPaddress, _timeout, _noOfDevicesScanned);
                    }
                    catch (Exception e)
                    {
                        // Rethrowing hands the error to the outer catch, which logs it and stops
                        // the rest of the range instead of skipping one address.
                        throw e;
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.WriteMessage(e.Message);
            }
            finally
            {
                // Pinging has ended, also when the last address failed or the range was empty.
                _pingMechanismStopped = true;
            }
        }

        //- To ping host by sending echo request and return if host is
        //  responding (true/false) or error occurred during the
        //  process (Nothing).


        private void PingDevice(string address, int timeout, int numberofdevicesscanned)
        {
            try
            {
                // Ping.Send blocks this task for up to timeout milliseconds, so addresses are
                // pinged one at a time.
                using (var p = new Ping())
                {
                    //To get ping message.
                    PingReply reply = p.Send(address, timeout);
                    // Reported before the reply is checked, so every address raises one event and
                    // a reachable one raises a second.
                    _pingScaninfo.ProgressInfo = "Pinging reachable device on : " + address + ". Device " + numberofdevicesscanned + " of " + _totalNoOfDevicesToBeScanned + " being scanned.";
                    //Update the Progress value in the progressbar.
                    // Position within the range as a rounded percentage. Math.Round rounds halves
                    // to even, so 1 of 8 (12.5) shows 12 and 254 of 254 shows 100.
                    _pingScaninfo.ProgressValue = (int)Math.Round((float)numberofdevicesscanned / _totalNoOfDevicesToBeScanned * 100f);
                    _pingScaninfo.ScanStatus = string.Empty;
                    networkScanningPingInfoEvent(_pingScaninfo);
                    //To check Ping Status
                    if (reply.Status == IPStatus.Success)
                    {
                        ModbusScanInfo modbusScanInfo = new ModbusScanInfo();
                        modbusScanInfo.IP = address;
                        modbusScanInfo.isDeviceScanned = false;
                        // The Modbus loop enumerates this queue on another task while holding the
                        // same lock, so this Enqueue waits until that pass ends.
                        lock (_pingMechanismReachableDevicesCollection.SyncRoot)
                        {
                            _pingMechanismReachableDevicesCollection.Enqueue(modbusScanInfo);
                        }
                        // To Give the Status Info
                        _pingScaninfo.ScanStatus = "Reachable IP address on:" + address;
                        _noofreachabledevices++;
                        _pingScaninfo.NoofDevicesFound = _noofreachabledevices;
                        //Update the Progress value in the progressbar.
                        _pingScaninfo.ProgressValue = (int)Math.Round((float)numberofdevicesscanned / _totalNoOfDevicesToBeScanned * 100f);
                        // Set after the host is queued, so the Modbus loop's next pass finds the
                        // entry.
                        _updateModbusScanOnPingQueueCollectionChangedFlag = true;
                        networkScanningPingInfoEvent(_pingScaninfo);
                        _pingScaninfo.ScanStatus = string.Empty;
                    }
                    else
                    {
                        //Update the Progress value in the progressbar.
                        _pingScaninfo.ProgressValue = (int)Math.Round((float)numberofdevicesscanned / _totalNoOfDevicesToBeScanned * 100f);
                        _pingScaninfo.NoofDevicesFound = _noofreachabledevices;
                        _pingScaninfo.ScanStatus = string.Empty;
                        networkScanningPingInfoEvent(_pingScaninfo);
                    }
                    // Set after the last address whatever its reply (and by the ping loop once it
                    // ends); the Modbus loop reports done only once this is true.
                    if (numberofdevicesscanned == _totalNoOfDevicesToBeScanned)
                    {
                        _pingMechanismStopped = true;
                    }
                }
            }
            catch (Exception e)
            {
                // The failed address raises no event; if it was the last one, the ping loop's
                // finally block still marks pinging as done.
                LogManager.WriteMessage(e.Message);            
            }
        }

        public void OnModbusScanAction()
        {
            try
            {
                // Task.Run returns at once, so this catch sees only errors in starting the task;
                // an exception inside the loop ends the task without reaching it.
                Task.Run(() =>
                {
                    // Running count across the whole scan, shown as the host's position in the
                    // progress text.
                    int modbusDeviceCount = 0;
                    // Polls until the shared token is cancelled, which the Evritor loop does once
                    // every stage has finished.
                    while (!_cancellationToken.IsCancellationRequested)
                    {
                        if (_updateModbusScanOnPingQueueCollectionChangedFlag)
                        {
                            //To get the data from Queue safe view
                            lock (_pingMechanismReachableDevicesCollection.SyncRoot)
                            {
                                if (_pingMechanismReachableDevicesCollection != null)
                                {
                                    if (_pingMechanismReachableDevicesCollection.Count > 0)
                                    {
                                        // Every entry is visited on each pass; only the handled
                                        // mark stops a host from being probed twice.
                                        foreach (ModbusScanInfo scanInfo in _pingMechanismReachableDevicesCollection)
                                        {
                                            if (!scanInfo.isDeviceScanned)
                                            {
                                                modbusDeviceCount = modbusDeviceCount + 1;
                                                // The second argument is the current queue length,
                                                // shown as the total, and the third is this host's
                                                // running position.
                                                IsaModbusDevice(scanInfo.IP, _pingMechanismReachableDevicesCollection.Count, modbusDeviceCount);
                                                scanInfo.isDeviceScanned = true;
                                                _updateModbusScanOnPingQueueCollectionChangedFlag = false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Once pinging is over, the Modbus stage counts as finished only if no
                        // queued host is still unprobed; an empty queue counts as finished.
                        if (_pingMechanismStopped)
                        {
                            bool allHostsProbed = true;
                            if (_pingMechanismReachableDevicesCollection.Count > 0)
                            {
                                //To get each queued host from Queue
                                lock (_pingMechanismReachableDevicesCollection.SyncRoot)
                                {
                                    foreach (ModbusScanInfo queuedHost in _pingMechanismReachableDevicesCollection)
                                    {
                                        if (!queuedHost.isDeviceScanned)
                                        {
                                            allHostsProbed = false;
                                        }
                                    }
                                }
                            }
                            // Assigned on every pass, so it reflects the queue as it is now and
                            // does not stay set.
                            _modbusScanMechanismStopped = allHostsProbed;
                        }
                    }
                }, _cancellationToken);
            }
            catch (Exception ex)
            {

            }
        }

        private ScanPingInfoUpdate _pingScaninfo;

        private ScanModbusInfoUpdate _modbusScanInfo;

        private ScanEvritorDeviceInfoUpdate _evritorDeviceScanInfo;

        /// <summary>
        /// Connects on port 502, sends a fixed twelve-byte frame and makes one Read; a host whose
        /// reply passes the check is queued for the Evritor stage.
        /// </summary>
        private void IsaModbusDevice(string server, int modbusDeviceCount, int noOfModbusDevicesScanned)
        {
            try
            {
                int port = 502;
                // The constructor connects at once and _timeout does not govern this connect; a
                // refused or unreachable host throws into the catch below.
                using (TcpClient client = new TcpClient(server, port))
                {
                    // A host that never answers is given up after the scan's timeout.
                    client.ReceiveTimeout = _timeout;
                    // Text of the same bytes, used only for the console line after the write.
                    string message = "00 02 00 00 00 06 FF 08 00 00 00 01";
                    Byte[] data = new byte[] { 0x00, 0x02, 0x00, 0x00, 0x00, 0x06, 0xFF, 0x08, 0x00, 0x00, 0x00, 0x01 };
                    NetworkStream stream = client.GetStream();                 
                    // Send the message to the connected TcpServer. 
                    stream.Write(data, 0, data.Length);
                    Console.WriteLine("Sent: {0}", message);

                    // Receive the TcpServer.response.
                    Byte[] buffer = new byte[12];

                    // Read the first batch of the TcpServer response bytes.
                    // Reads at most twelve bytes; one Read may return fewer, and returns zero if
                    // the device closed the connection.
                    Int32 bytes = stream.Read(buffer, 0, data.Length);
                    // Reported for every host whose read returned, whether it matches or not.
                    _modbusScanInfo.ProgressInfo = "Pinging reachable modbus device on : " + server + ". Device " + noOfModbusDevicesScanned + " of " + modbusDeviceCount + " being scanned.";
                    networkScanningModbusInfoEvent(_modbusScanInfo);


                    // One Read of twelve bytes is enough, whatever they hold. A shorter read
                    // leaves zeros in the unread bytes, and the sent frame ends in 0x01, so the
                    // comparison cannot pass either.
                    if ((data.SequenceEqual(buffer)) || bytes == 12)
                    {
                        // Pre-increment, so the first matching host reports 1.
                        _modbusScanInfo.NoofModbusDevicesFound = ++this._noOfModbusDevicesScanned;
                        _modbusScanInfo.ScanStatus = "Reachable  Modbus IP address on:" + server;
                        EvritorDeviceInfo evritorDeviceInfo = new EvritorDeviceInfo();
                        evritorDeviceInfo.IP = server;
                        evritorDeviceInfo.isDeviceModbusScanned = false;
                        // The Evritor loop enumerates this queue on its own task under the same
                        // lock.
                        lock (_modbusScanReachableDevicesCollection.SyncRoot)
                        {
                            _modbusScanReachableDevicesCollection.Enqueue(evritorDeviceInfo);
                        }
                        // Tells the Evritor loop a new host is queued.
                        _updateEvritorDeviceScanOnModbusQueueCollectionChangedFlag = true;
                        networkScanningModbusInfoEvent(_modbusScanInfo);
                        _modbusScanInfo.ScanStatus = string.Empty;


                    }
                    else
                    {
                        // No event is raised here; this text equals what was already reported
                        // above.
                        _modbusScanInfo.ProgressInfo = "Pinging reachable modbus device on : " + server + ". Device " + noOfModbusDevicesScanned + " of " + modbusDeviceCount + " being scanned.";
                        //if the data not received,no device found within the timeout
                    }
                    // Close everything.
                    stream.Close();
                    client.Close();
                }
            }
            catch (Exception ex)
            {
                // Connect failures and read timeouts end up here; the caller still marks the host
                // as probed, so it is not tried again.
                LogManager.WriteMessage(ex.Message);
                _modbusScanInfo.ProgressInfo = "Pinging reachable modbus device on : " + server + ". Device " + noOfModbusDevicesScanned + " of " + modbusDeviceCount + " being scanned.";
                networkScanningModbusInfoEvent(_modbusScanInfo);

            }
        }

        private Queue _pingMechanismReachableDevicesCollection;

        private Queue _modbusScanReachableDevicesCollection;

        /// <summary>
        /// Reads each Modbus-reachable host over HTTP, possibly through the OPC server, and ends
        /// the whole scan when nothing is left. One EvritorDeviceScanning instance serves every
        /// host.
        /// </summary>
        private void ScanEvritorDevices()
        {
            try
            {
                // Because one instance serves every host, an OPC manager replaced inside
                // AddPortusingIPAddress while reading one host is the one used for the next.
                EvritorDeviceScanning evritorDeviceScanning = new EvritorDeviceScanning();
                Task.Run(() =>
                {
                    // Like the Modbus loop, it rereads the token field on each pass and polls
                    // without pausing.
                    while (!_cancellationToken.IsCancellationRequested)
                    {

                        if (_updateEvritorDeviceScanOnModbusQueueCollectionChangedFlag)
                        {
                            // Held through every HTTP read in the pass, so IsaModbusDevice waits
                            // at its Enqueue, and the ping task waits too on the ping-queue lock
                            // the Modbus loop holds meanwhile.
                            lock (_modbusScanReachableDevicesCollection.SyncRoot)
                            {
                                if (_modbusScanReachableDevicesCollection != null)
                                {
                                    if (_modbusScanReachableDevicesCollection.Count > 0)
                                    {
                                        foreach (EvritorDeviceInfo scanInfo in _modbusScanReachableDevicesCollection)
                                        {
                                            if (!scanInfo.isDeviceModbusScanned)
                                            {
                                                // Returns null when the status or the host name
                                                // could not be read even after the OPC route; such
                                                // hosts are marked handled without an event.
                                                ScanEvritorDeviceInfoUpdate scanEvritorDeviceInfo = evritorDeviceScanning.PeformEvritorDeviceNetworkScan(scanInfo.IP);
                                                if (scanEvritorDeviceInfo != null)
                                                {
                                                    _noOfEvritorDevicesScanned++;
                                                    // The result is copied into the shared progress
                                                    // object, so the event also carries ipaddress and
                                                    // the running counts.
                                                    _evritorDeviceScanInfo.deviceStatus = scanEvritorDeviceInfo.deviceStatus;
                                                    _evritorDeviceScanInfo.HostName = scanEvritorDeviceInfo.HostName;
                                                    _evritorDeviceScanInfo.ipaddress = scanInfo.IP;
                                                    _evritorDeviceScanInfo.NoofEvritorDevicesFound = _noOfEvritorDevicesScanned;
                                                    // The position is the found count, so with 3 queued
                                                    // hosts where only the first and third answer, the
                                                    // third reports "Device 2 of 3".
                                                    _evritorDeviceScanInfo.ProgressInfo = "Pinging reachable Evritor device on : " + scanInfo.IP + ". Device " + _noOfEvritorDevicesScanned + " of " + _modbusScanReachableDevicesCollection.Count + " being scanned.";
                                                    _evritorDeviceScanInfo.ScanStatus = "Reachable  Evritor Devices found using  IP address :" + scanInfo.IP;
                                                    networkScanningEvritorDeviceInfoEvent(_evritorDeviceScanInfo);
                                                    _evritorDeviceScanInfo.ScanStatus = string.Empty;
                                                }
                                                // Marked handled whether the read succeeded or not,
                                                // so no host is read twice in one scan.
                                                scanInfo.isDeviceModbusScanned = true;
                                                _updateEvritorDeviceScanOnModbusQueueCollectionChangedFlag = false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Stays false unless the loop from OnModbusScanAction runs, so without
                        // that loop only CancelNetworkScanning ends this one.
                        if (_modbusScanMechanismStopped)
                        {
                            bool modbusScanMechanismStop = true;
                            if (_modbusScanReachableDevicesCollection.Count > 0)
                            {
                                //To get each queued host from Queue
                                lock (_modbusScanReachableDevicesCollection.SyncRoot)
                                {
                                    foreach (EvritorDeviceInfo queuedHost in _modbusScanReachableDevicesCollection)
                                    {
                                        if (!queuedHost.isDeviceModbusScanned)
                                        {
                                            modbusScanMechanismStop = false;
                                        }
                                    }
                                }
                            }
                            // Every stage is done. Both final events go out, and cancelling the
                            // shared token ends this loop and the Modbus loop on their next check.
                            if (modbusScanMechanismStop)
                            {
                                _evritorDeviceScanInfo.ProgressInfo = "Evritor devices scanning completed.";
                                _evritorDeviceScanInfo.ProgressValue = 100;
                                networkScanningEvritorDeviceInfoEvent(_evritorDeviceScanInfo);

                                _modbusScanInfo.ProgressInfo = "Modbus devices scanning completed.";
                                _modbusScanInfo.ProgressValue = 100;
                                networkScanningModbusInfoEvent(_modbusScanInfo);

                                _cancellationTokenSource.Cancel();
                            }
                        }
                    }
                }, _cancellationToken);
            }
            catch (Exception ex)
            {

            }
        }





    }
    /// <summary>
    /// Ping-stage queue entry; isDeviceScanned becomes true once the Modbus probe has run, whatever
    /// its result.
    /// </summary>
    public class ModbusScanInfo
    {
        public string IP;
        public bool isDeviceScanned;
    }
    /// <summary>
    /// Modbus-stage queue entry; isDeviceModbusScanned becomes true once the HTTP read has run,
    /// whatever its result.
    /// </summary>
    public class EvritorDeviceInfo
    {
        public string IP;
        public bool isDeviceModbusScanned;
    }
}
