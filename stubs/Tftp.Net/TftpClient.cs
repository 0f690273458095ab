// Stand-in for the Tftp.Net library, which the package registry does not serve: a small TFTP
// client (RFC 1350, with the block-size option of RFC 2347 and 2348) holding only the members that
// 004 TftpManager calls. It uploads a stream with a write request and waits for each block's ACK.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tftp.Net
{
    public enum TftpTransferMode { netascii, octet, mail }

    public delegate void TftpEventHandler(ITftpTransfer transfer);
    public delegate void TftpProgressHandler(ITftpTransfer transfer, TftpTransferProgress progress);
    public delegate void TftpErrorHandler(ITftpTransfer transfer, TftpTransferError error);

    public class TftpTransferProgress
    {
        public long TransferredBytes { get; }
        public long TotalBytes { get; }
        public TftpTransferProgress(long transferred, long total) { TransferredBytes = transferred; TotalBytes = total; }
        public override string ToString() { return TransferredBytes + "/" + TotalBytes + " bytes"; }
    }

    public class TftpTransferError
    {
        public string Message { get; }
        public TftpTransferError(string message) { Message = message; }
        public override string ToString() { return Message; }
    }

    public interface ITftpTransfer
    {
        event TftpProgressHandler OnProgress;
        event TftpErrorHandler OnError;
        event TftpEventHandler OnFinished;
        TftpTransferMode TransferMode { get; set; }
        int BlockSize { get; set; }
        void Start(Stream data);
    }

    public class TftpClient
    {
        private readonly IPEndPoint server;

        public TftpClient(string host)
        {
            // This stub accepts only a numeric IP address, so a host name makes IPAddress.Parse
            // throw a FormatException, unlike Tftp.Net, which resolves the name through DNS. The
            // port is fixed at 69, the standard TFTP port.
            server = new IPEndPoint(IPAddress.Parse(host), 69);
        }

        public ITftpTransfer Upload(string filename)
        {
            return new UploadTransfer(server, filename);
        }
    }

    /// <summary>
    /// One write transfer on a thread of its own. It raises exactly one of OnFinished or OnError,
    /// then closes its socket and the stream it was given.
    /// </summary>
    internal class UploadTransfer : ITftpTransfer
    {
        private const int Timeout = 2000, Retries = 3;
        private const ushort WRQ = 2, DATA = 3, ACK = 4, ERROR = 5, OACK = 6;
        private readonly IPEndPoint server;
        private readonly string filename;

        public event TftpProgressHandler OnProgress;
        public event TftpErrorHandler OnError;
        public event TftpEventHandler OnFinished;
        public TftpTransferMode TransferMode { get; set; } = TftpTransferMode.octet;
        public int BlockSize { get; set; } = 512;

        public UploadTransfer(IPEndPoint server, string filename)
        {
            this.server = server;
            this.filename = filename;
        }

        public void Start(Stream data)
        {
            new Thread(() => Run(data)) { IsBackground = true }.Start();
        }

        private void Run(Stream data)
        {
            string error = null;
            try
            {
                using (data)
                using (var socket = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
                {
                    socket.Client.ReceiveTimeout = Timeout;
                    error = Send(socket, data);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            if (error == null)
                OnFinished?.Invoke(this);
            else
                OnError?.Invoke(this, new TftpTransferError(error));
        }

        private string Send(UdpClient socket, Stream data)
        {
            var request = new MemoryStream();
            WriteShort(request, WRQ);
            WriteText(request, filename);
            WriteText(request, TransferMode.ToString());
            if (BlockSize != 512)
            {
                WriteText(request, "blksize");
                WriteText(request, BlockSize.ToString());
            }
            IPEndPoint peer = server;
            byte[] reply = Exchange(socket, request.ToArray(), ref peer, true, 0, out string error);
            if (reply == null)
                return error;
            int blockSize = ReadShort(reply, 0) == OACK ? ReadBlockSize(reply) : 512;

            long total = data.CanSeek ? data.Length : -1, sent = 0;
            ushort block = 0;
            var buffer = new byte[blockSize];
            int count;
            do
            {
                count = ReadFull(data, buffer);
                block++;
                var packet = new byte[4 + count];
                packet[1] = (byte)DATA;
                packet[2] = (byte)(block >> 8);
                packet[3] = (byte)block;
                Array.Copy(buffer, 0, packet, 4, count);
                if (Exchange(socket, packet, ref peer, false, block, out error) == null)
                    return error;
                sent += count;
                OnProgress?.Invoke(this, new TftpTransferProgress(sent, total));
            }
            while (count == blockSize);
            return null;
        }

        /// <summary>
        /// Sends a packet and waits for its answer: the ACK of the block, or for the request an
        /// ACK 0 or an OACK, whose sender becomes the peer. Resends on timeout.
        /// </summary>
        private byte[] Exchange(UdpClient socket, byte[] packet, ref IPEndPoint peer, bool isRequest, ushort block, out string error)
        {
            for (int attempt = 0; attempt < Retries; attempt++)
            {
                socket.Send(packet, packet.Length, peer);
                DateTime deadline = DateTime.UtcNow.AddMilliseconds(Timeout);
                while (DateTime.UtcNow < deadline)
                {
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] reply;
                    try
                    {
                        reply = socket.Receive(ref from);
                    }
                    catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut || ex.SocketErrorCode == SocketError.ConnectionReset)
                    {
                        break;
                    }
                    if (reply.Length < 4 || !from.Address.Equals(peer.Address) || (!isRequest && from.Port != peer.Port))
                        continue;
                    ushort opcode = ReadShort(reply, 0);
                    if (opcode == ERROR)
                    {
                        error = "Error " + ReadShort(reply, 2) + ": " + Encoding.ASCII.GetString(reply, 4, reply.Length - 4).TrimEnd('\0');
                        return null;
                    }
                    if ((opcode == ACK && ReadShort(reply, 2) == block) || (isRequest && opcode == OACK))
                    {
                        peer = from;
                        error = null;
                        return reply;
                    }
                }
            }
            error = "Timed out waiting for the acknowledgement of block " + block;
            return null;
        }

        private static int ReadBlockSize(byte[] oack)
        {
            string[] parts = Encoding.ASCII.GetString(oack, 2, oack.Length - 2).Split('\0');
            for (int i = 0; i + 1 < parts.Length; i += 2)
                if (parts[i].Equals("blksize", StringComparison.OrdinalIgnoreCase))
                    return int.Parse(parts[i + 1]);
            return 512;
        }

        private static int ReadFull(Stream data, byte[] buffer)
        {
            int total = 0, read;
            while (total < buffer.Length && (read = data.Read(buffer, total, buffer.Length - total)) > 0)
                total += read;
            return total;
        }

        private static ushort ReadShort(byte[] data, int offset)
        {
            return (ushort)((data[offset] << 8) | data[offset + 1]);
        }

        private static void WriteShort(Stream stream, ushort value)
        {
            stream.WriteByte((byte)(value >> 8));
            stream.WriteByte((byte)value);
        }

        private static void WriteText(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
            stream.WriteByte(0);
        }
    }
}
