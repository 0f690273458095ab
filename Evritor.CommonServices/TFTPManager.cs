/*
 * Uploads a firmware or device image to a device over TFTP with the Tftp.Net client and reports
 * whether the transfer finished. PerformTFTPfileUpload copies the image into the working directory
 * under a fixed name, starts the transfer and blocks on an AutoResetEvent. The error and finished
 * handlers set transferSucceeded and then signal that event. DoTFTPUpgrade repeats the upload up
 * to three times and reads the flag after each attempt.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Configuration;
using Tftp.Net;

using Evritor.UpgradeUtility;

namespace Evritor.CommonServices
{
    public class TftpManager
    {
        public bool transferSucceeded = false;
        /// <summary>
        /// Static, so every instance waits on and signals the same event, and each Set releases one
        /// waiter.
        /// </summary>
        private static AutoResetEvent TransferFinishedEvent = new AutoResetEvent(false);

        public void PerformTFTPfileUpload(string filepath, string UpgradeType, string ipaddress, string firmwarefilename)
        {
            try
            {
                TftpClient tclient = new TftpClient(ipaddress);
                string uploadFileName = string.Empty;

                string currentDirectory = Directory.GetCurrentDirectory();

                if (UpgradeType == "firmware")
                {
                    // Overwrites any earlier copy. The bare file name used below resolves against
                    // the current directory, which is where the copy goes. Any other UpgradeType
                    // leaves the name empty, so the upload fails and the catch only writes to the
                    // console.
                    File.Copy(Path.Combine(filepath, firmwarefilename), Path.Combine(currentDirectory, "iap.app"), true);
                    uploadFileName = "iap.app";
                }
                else if (UpgradeType == "device")
                {
                    File.Copy(Path.Combine(filepath, firmwarefilename), Path.Combine(currentDirectory, "epack.app"), true);
                    uploadFileName = "epack.app";
                }

                if (File.Exists(uploadFileName) == false)
                {
                    Console.WriteLine("File does not exist");
                }

                ITftpTransfer transfer = tclient.Upload(uploadFileName);

                StartTransfer(transfer, new FileStream(uploadFileName, FileMode.Open, FileAccess.Read));
                // Blocks until OnError or OnFinished calls Set.
                TransferFinishedEvent.WaitOne();
                // wait for the system to be ready for http requests
                Thread.Sleep(250);
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.Message);
            }
        }

        public void StartTransfer(ITftpTransfer transfer, Stream stream)
        {
            // Handlers are attached before Start so that no event is missed. Octet mode sends the
            // image as raw bytes, in 128-byte blocks.
            transfer.OnProgress += new TftpProgressHandler(transfer_OnProgress);
            transfer.OnError += new TftpErrorHandler(transfer_OnError);
            transfer.OnFinished += new TftpEventHandler(transfer_OnFinshed);
            transfer.TransferMode = TftpTransferMode.octet;
            transfer.BlockSize = 128;

            transfer.Start(stream);
        }

        public void transfer_OnProgress(ITftpTransfer transfer, TftpTransferProgress progress)
        {
            // Every progress event clears the flag, so only OnFinished can leave it true.
            transferSucceeded = false;
            Console.WriteLine("Transfer running. Progress: " + progress);
        }

        public void transfer_OnError(ITftpTransfer transfer, TftpTransferError error)
        {
            Console.WriteLine("Transfer failed: " + error);
            
            transferSucceeded = false;
            TransferFinishedEvent.Set();
        }
        public void transfer_OnFinshed(ITftpTransfer transfer)
        {
            Console.WriteLine("Transfer succeeded.");
            
            // The flag is set before Set so that the waiting thread reads the final result.
            transferSucceeded = true;
            TransferFinishedEvent.Set();
        }

        public bool GetTFTPfileUploadStatus()
        {
            return transferSucceeded;
        }

        /// <summary>
        /// Up to three attempts, waiting TftpRetryWaitTime seconds after each failure, including
        /// the last one. Each attempt's result is read through GetTFTPfileUploadStatus.
        /// </summary>
        public bool DoTFTPUpgrade(string extractpath, string upgradetype, string ipaddress, string firmwarefilename)
        {
            bool uploaded = false;
            try
            {
                for (int i = 0; i < 3; i++)
                {
                    PerformTFTPfileUpload(extractpath, upgradetype, ipaddress, firmwarefilename);
                    Thread.Sleep(250);
                    if (GetTFTPfileUploadStatus() == true)
                    {
                        uploaded = true;
                        break;
                    }
                    LogManager.WriteMessage("TFTP Upload Failed.retrying...");
                    LogManager.WriteMessage("Waiting for the device to Re-Establish communication... ");

                    try
                    {
                        // TftpRetryWaitTime is in seconds: "30" waits 30000 ms. A missing or
                        // non-numeric setting falls back to 45000 ms.
                        Thread.Sleep((Int32.Parse(ConfigurationManager.AppSettings["TftpRetryWaitTime"])) *1000);
                    }
                    catch (Exception ex) when (ex is ConfigurationErrorsException || ex is ArgumentNullException || ex is FormatException || ex is OverflowException)
                    {
                        LogManager.WriteMessage("Error while retrying  wait time from the settings Tab. using Default value 45000 ms ");
                        Thread.Sleep(45000);
                    }
                }
                return uploaded;
            }
            catch (Exception exc)
            {
                // Any other exception ends all retries and returns false.
                LogManager.WriteErrorLog("TFTPManager.cs", "DoTFTPUpgrade", exc);
                return false;
            }
        }

    }
}
