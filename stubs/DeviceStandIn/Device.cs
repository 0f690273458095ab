// Plain stand-in for a controller on the network, for trying the tool without hardware. A device
// is not rebuilt: this answers, from the identity it is started with, what the tool asks of one:
// ping (the machine answers), the Modbus TCP echo (function 8) on port 502, HTTP on port 80
// (/status?fmt=json, the home page whose first link names the host, /resetinstrument, which
// restarts it in operating mode, the multipart boot upload to /upgrade/boot) and TFTP write
// requests on UDP port 69, whose files it stores in its folder. Start it with the address it
// listens on, e.g.
//   dotnet run --project stubs/DeviceStandIn -- 127.0.0.2 E1A1 1234567 V504 V413 V413 operating epack-1 files
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Evritor.DeviceStandIn
{
    public class Device : IDisposable
    {
        public string Address, TypeId, Serial, Boot, Firmware, DeviceVersion, Mode, HostName, Folder;
        /// <summary>The software version in hex as the device reports it; by default the device version's digits ("V413" gives "0413").</summary>
        public string VendorId = "341", HardwareVersion = "1", SoftwareVersion;
        /// <summary>Number of /resetinstrument requests received; a reset restarts the device in operating mode.</summary>
        public int Resets;
        private HttpListener http;
        private TcpListener modbus;
        private UdpClient tftp;
        private volatile bool stopped;

        public static void Main(string[] args)
        {
            if (args.Length < 9)
            {
                Console.WriteLine("usage: DeviceStandIn address typeId serial boot firmware device mode hostName folder");
                return;
            }
            using (Device device = new Device { Address = args[0], TypeId = args[1], Serial = args[2], Boot = args[3], Firmware = args[4], DeviceVersion = args[5], Mode = args[6], HostName = args[7], Folder = args[8] })
            {
                device.Start();
                Console.WriteLine("Device " + device.TypeId + " " + device.Serial + " on " + device.Address + "; press Enter to stop");
                Console.ReadLine();
            }
        }

        public void Start()
        {
            Directory.CreateDirectory(Folder);
            IPAddress ip = IPAddress.Parse(Address);
            modbus = new TcpListener(ip, 502);
            modbus.Start();
            tftp = new UdpClient(new IPEndPoint(ip, 69));
            http = new HttpListener();
            http.Prefixes.Add("http://" + Address + ":80/");
            http.Start();
            Run(ServeModbus);
            Run(ServeTftp);
            Run(ServeHttp);
        }

        public void Dispose()
        {
            stopped = true;
            modbus?.Stop();
            tftp?.Close();
            http?.Close();
        }

        private void Run(Action loop)
        {
            new Thread(() => { try { loop(); } catch (Exception) when (stopped) { } }) { IsBackground = true }.Start();
        }

        private void Log(string text)
        {
            Console.WriteLine(Address + ": " + text);
        }

        private void ServeModbus()
        {
            while (!stopped)
            {
                TcpClient client = modbus.AcceptTcpClient();
                Run(() =>
                {
                    using (client)
                    {
                        NetworkStream stream = client.GetStream();
                        var frame = new byte[260];
                        int read;
                        // Each read is treated as one frame, and only function 8 is echoed,
                        // whatever the sub-function. A Modbus server would answer other functions
                        // with an exception response; here they get no reply.
                        while ((read = stream.Read(frame, 0, frame.Length)) > 0)
                        {
                            // Function 8 (diagnostics), sub-function 0 echoes the request.
                            if (read >= 8 && frame[7] == 8)
                                stream.Write(frame, 0, read);
                        }
                    }
                });
            }
        }

        private void ServeHttp()
        {
            while (!stopped)
            {
                HttpListenerContext context = http.GetContext();
                string path = context.Request.Url.AbsolutePath;
                Log(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery);
                string body;
                if (path == "/status")
                    body = "{\"status\":{\"mode\":\"" + Mode + "\",\"sn\":\"" + Serial + "\",\"vendorID\":\"" + VendorId + "\",\"deviceID\":\"" + TypeId + "\"}," +
                           "\"version\":{\"boot\":\"" + Boot + "\",\"firmware\":\"" + Firmware + "\",\"device\":\"" + DeviceVersion + "\",\"HWversion\":\"" + HardwareVersion + "\",\"SWversion\":\"" + (SoftwareVersion ?? new string(DeviceVersion.Where(char.IsDigit).ToArray()).PadLeft(4, '0')) + "\"}}";
                else if (path == "/resetinstrument")
                {
                    Interlocked.Increment(ref Resets);
                    Mode = "operating";
                    body = "<html><body>Resetting</body></html>";
                }
                else if (path == "/upgrade/boot" && context.Request.HttpMethod == "POST")
                    body = SaveUpload(context.Request) ? "<html><body>Upload complete</body></html>" : null;
                else if (path == "/")
                    body = "<html><body>\n<a href=\"http://" + HostName + "\">" + HostName + "</a>\n</body></html>";
                else
                    body = null;
                context.Response.StatusCode = body == null ? 404 : 200;
                byte[] bytes = Encoding.UTF8.GetBytes(body ?? "Not found");
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>Stores the file part of a multipart/form-data upload under its file name.</summary>
        private bool SaveUpload(HttpListenerRequest request)
        {
            string boundary = request.ContentType?.Split(new[] { "boundary=" }, StringSplitOptions.None).ElementAtOrDefault(1);
            if (boundary == null)
                return false;
            var buffer = new MemoryStream();
            request.InputStream.CopyTo(buffer);
            byte[] body = buffer.ToArray();
            byte[] delimiter = Encoding.ASCII.GetBytes("\r\n--" + boundary);
            int start = IndexOf(body, delimiter, 0);
            while (start >= 0)
            {
                int headersEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                int next = headersEnd < 0 ? -1 : IndexOf(body, delimiter, headersEnd);
                if (next < 0)
                    return false;
                string headers = Encoding.UTF8.GetString(body, start, headersEnd - start);
                int nameAt = headers.IndexOf("filename=\"");
                if (nameAt >= 0)
                {
                    string name = Path.GetFileName(headers.Substring(nameAt + 10).Split('"')[0]);
                    File.WriteAllBytes(Path.Combine(Folder, name), body.Skip(headersEnd + 4).Take(next - headersEnd - 4).ToArray());
                    Log("received " + name);
                    return true;
                }
                start = next;
            }
            return false;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
                if (data.Skip(i).Take(pattern.Length).SequenceEqual(pattern))
                    return i;
            return -1;
        }

        private void ServeTftp()
        {
            while (!stopped)
            {
                IPEndPoint client = new IPEndPoint(IPAddress.Any, 0);
                byte[] request = tftp.Receive(ref client);
                // Only write requests (opcode 2) are served, and other packets are dropped
                // silently. A TFTP server answers a request it cannot serve with an error packet.
                if (request.Length < 4 || request[1] != 2)
                    continue;
                string[] fields = Encoding.ASCII.GetString(request, 2, request.Length - 2).Split('\0');
                IPEndPoint peer = client;
                Run(() => ReceiveFile(peer, fields));
            }
        }

        /// <summary>Answers one write request from a port of its own (RFC 1350, 2347, 2348).</summary>
        private void ReceiveFile(IPEndPoint peer, string[] fields)
        {
            string name = Path.GetFileName(fields[0]);
            int blockSize = 512;
            var options = new MemoryStream();
            // Only the blksize option is read and acknowledged. The transfer mode in fields[1] is
            // not used, so netascii data is stored without the conversion a TFTP server applies.
            for (int i = 2; i + 1 < fields.Length; i += 2)
                if (fields[i].Equals("blksize", StringComparison.OrdinalIgnoreCase))
                {
                    blockSize = int.Parse(fields[i + 1]);
                    options.Write(Encoding.ASCII.GetBytes("blksize\0" + blockSize + "\0"));
                }
            using (var socket = new UdpClient(new IPEndPoint(IPAddress.Parse(Address), 0)))
            using (var file = new MemoryStream())
            {
                socket.Client.ReceiveTimeout = 5000;
                byte[] answer = options.Length > 0 ? new byte[] { 0, 6 }.Concat(options.ToArray()).ToArray() : new byte[] { 0, 4, 0, 0 };
                ushort expected = 1;
                while (true)
                {
                    socket.Send(answer, answer.Length, peer);
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] data;
                    try { data = socket.Receive(ref from); }
                    catch (SocketException) { Log("TFTP transfer of " + name + " timed out"); return; }
                    // Packets are accepted from any sender port, without the transfer ID check
                    // that RFC 1350 asks for.
                    if (data.Length < 4 || data[1] != 3)
                        continue;
                    ushort block = (ushort)((data[2] << 8) | data[3]);
                    answer = new byte[] { 0, 4, data[2], data[3] };
                    if (block != expected)
                        continue;
                    file.Write(data, 4, data.Length - 4);
                    expected++;
                    if (data.Length - 4 < blockSize)
                        break;
                }
                socket.Send(answer, answer.Length, peer);
                File.WriteAllBytes(Path.Combine(Folder, name), file.ToArray());
                Log("TFTP received " + name + " (" + file.Length + " bytes)");
            }
        }
    }
}
