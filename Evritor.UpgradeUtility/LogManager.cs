/*
 * Static logging built on System.Diagnostics.Trace. CreateTraceListner must be called first: it
 * builds a timestamped log file name, creates the file under the temp path and installs a
 * DefaultTraceListener that writes to it. Every other method writes a formatted block through
 * Trace while holding the shared _loggingLock, so blocks from different threads do not interleave.
 * UpdateDeviceName sets a prefix that WriteMessage and ActionLog put in front of their text.
 * StartLogging and EndLogging bracket a session with the OS version and the process memory
 * figures.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security.Permissions;
using System.Windows.Threading;

namespace Evritor.UpgradeUtility
{
    public class LogManager
    {
        #region Local Fields
        /// <summary>
        /// Stays empty until CreateTraceListner runs, so StartLogging called earlier prints an
        /// empty name.
        /// </summary>
        static string LogFileName = string.Empty;
        /// <summary>
        /// Only printed by StartLogging.
        /// </summary>
        static readonly string Logfilepath = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Captured once when the type initializes; EndLogging reads its memory figures from this
        /// instance.
        /// </summary>
        static readonly Process ProcessInfo = Process.GetCurrentProcess();
        static readonly Random Random = new Random();
        static string deviceName = ""; 
        /// <summary>
        /// Shared by every writing method and by CreateTraceListner, so a listener swap cannot
        /// happen in the middle of a block.
        /// </summary>
        static object _loggingLock = new object();
        #endregion //Local Fields

        #region Methods

        #region Create Trace Listner

        /// <summary>
        /// Create Trace.
        /// </summary>
        ///
        /// <returns> Trace File Name </returns>
        public static string CreateTraceListner()
        {
            // The timestamp runs from a four-digit year down to three-digit milliseconds (17
            // digits), so two calls only collide if they fall in the same millisecond. The name is
            // assigned before the lock is taken.
            LogFileName = "EvritorFirmwareManagementToolLog_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".log";

            // RemoveAt(0) drops only the first listener. When that is the listener from an earlier
            // call, a repeat call replaces the log file rather than adding another.
            lock (_loggingLock)
            {

                ///Remove the existing trace listner
                if (Trace.Listeners.Count > 0)
                    Trace.Listeners.RemoveAt(0);

                string filename = Path.Combine(Path.GetTempPath(), LogFileName);

                // Creates the file empty and disposes the stream at once, so no handle stays open
                // when the listener later writes to the same path.
                if (!File.Exists(filename))
                    File.Create(filename).Dispose();

                // Setting LogFileName makes this listener write each Trace message to the file as
                // well as to the debugger output.
                DefaultTraceListener defaultTraceListener = new DefaultTraceListener();
                defaultTraceListener.LogFileName = filename;


                // Add DefaultTraceListener.
                Trace.Listeners.Add(defaultTraceListener);


                // Returns the full path, not just LogFileName.
                return filename;
            }
        }  
        #endregion //Create Trace Listner

        #region UpdateDeviceName
        /// <summary>
        /// To update Device name
        /// </summary>
        public static void UpdateDeviceName(string devicename)
        {
            // The name is joined to messages with no separator, so any spacing has to be part of
            // the value passed here.
            deviceName = devicename;
        }
        #endregion update device name

        #region Write Start Log
        /// <summary>
        /// Write Current Status of the system.
        /// </summary>
        public static void StartLogging()
        {
            // Unlike EndLogging, this takes a fresh Process object on each call.
            Process currentProcess = Process.GetCurrentProcess();

            lock (_loggingLock)
            {
                Trace.WriteLine("\r\n NameoftheLogFile           " + LogFileName);
                Trace.WriteLine("\r\n PathoftheLogFile           " + Logfilepath);
                Trace.WriteLine("\r\n");
                Trace.WriteLine("\r\n StructureoftheLogFile");
                Trace.WriteLine("\r\n==========================================================================");
                Trace.WriteLine("\r\n Version");
                Trace.WriteLine("\r\n Start                    " + DateTime.Now);
                Trace.WriteLine("\r\n");
                Trace.WriteLine("\r\n OS Version                 " + Environment.OSVersion);
                Trace.WriteLine("\r\n");
                Trace.WriteLine("\r\n Memory ");
                // Integer division by 1024 truncates: 5,000,000 bytes is logged as 4882 KBytes.
                Trace.WriteLine("\r\n Virtual Memory                        : " + (currentProcess.VirtualMemorySize64 / 1024) + " KBytes of Memory.");
                Trace.WriteLine("\r\n MAX Virtual Memory                : " + (currentProcess.PeakVirtualMemorySize64 / 1024) + " KBytes of Memory.");
                Trace.WriteLine("\r\n PrivateMemory                        : " + (currentProcess.PrivateMemorySize64 / 1024) + " KBytes of Memory.");
                Trace.WriteLine("\r\n Virtual Memory Paging File            : " + (currentProcess.PagedMemorySize64 / 1024) + " KBytes of Memory.");
                Trace.WriteLine("\r\n MAXVirtualMemoryPagingFile    : " + (currentProcess.PeakPagedMemorySize64 / 1024) + " KBytes of Memory.");
                Trace.WriteLine("\r\n Pageable System Memory                : " + (currentProcess.PagedSystemMemorySize64 / 1024) + " KBytes of Memory.");
                Trace.WriteLine("\r\n");
                Trace.Flush();
            }
        }
        #endregion Write Start Log

        #region Write Extended Log Message
        /// <summary>
        /// Writes the Extended Log Message.
        /// </summary>
        ///
        /// <param name="strLogMessage"> string Log Message. </param>
        public static void WriteMessage(string strLogMessage)
        {
            lock (_loggingLock)
            {
                // The invariant culture keeps the timestamp format the same whatever the machine's
                // locale.
                Trace.WriteLine("\r\n" + DateTime.Now.ToString(CultureInfo.InvariantCulture) + " : " + deviceName + strLogMessage);
                Trace.Flush();
            }
        }
        #endregion Write Extended Log Message

        #region WriteExceptionLog
        /// <summary>
        /// writes exception log
        /// </summary>
        ///
        /// <param name="exceptionMessage">exception message</param>
        public static void WriteExceptionLog(string exceptionMessage)
        {
            // Unlike WriteMessage and StartLogging, this method does not call Trace.Flush.
            lock (_loggingLock)
            {
                Trace.WriteLine("\r\n");
                Trace.WriteLine("\r\n Log                 " + DateTime.Now.ToString(CultureInfo.InvariantCulture));
                Trace.WriteLine("\r\n Exception Handling");
                Trace.WriteLine("\r\n Exception");
                Trace.WriteLine("\r\n ExceptionTab " + exceptionMessage);
                Trace.WriteLine("\r\n---------------------------------------------------------------------------");
            }
        }

        /// <summary>
        /// Writes a timestamped block with the device-name prefix and a separator line. It does not
        /// flush.
        /// </summary>
        public static void ActionLog(string action)
        {
            lock (_loggingLock)
            {
                Trace.WriteLine("\r\n");
                Trace.WriteLine("\r\n Log                 " + DateTime.Now.ToString(CultureInfo.InvariantCulture));
                Trace.WriteLine("\r\n" + deviceName + action);
                Trace.WriteLine("\r\n---------------------------------------------------------------------------");
            }

        }

        /// <summary>
        /// writes error log
        /// </summary>
        ///
        /// <param name="fileName">file name</param>
        /// <param name="methodName">method name</param>
        /// <param name="exception">exception</param>
        public static void WriteErrorLog(string fileName, string methodName, Exception exception)
        {

            // Reads Message and StackTrace from the exception, so a null exception throws inside
            // the lock. The lock is still released.
            lock (_loggingLock)
            {

                Trace.WriteLine("\r\n");
                Trace.WriteLine("\r\n Throw                " + DateTime.Now.ToString(CultureInfo.InvariantCulture));
                Trace.WriteLine("\r\n Error Handling");
                Trace.WriteLine("\r\n Error");
                Trace.WriteLine("\r\n File " + fileName + " Method Name " + methodName);
                Trace.WriteLine("\r\n Converter " + exception.Message);
                Trace.WriteLine("\r\n Error Level " + exception.StackTrace);
                Trace.WriteLine("\r\n---------------------------------------------------------------------------");
            }

        }
        #endregion //WriteErrorLog

        #region EndLogging
        /// <summary>
        /// End Logging.
        /// </summary>
        public static void EndLogging()
        {
            // Uses the ProcessInfo instance captured at type initialization rather than a new
            // Process object, and ends with the separator line without flushing.
            lock (_loggingLock)
            {
                Trace.WriteLine("\r\n Version");
                Trace.WriteLine("\r\n STOP                      " + DateTime.Now.ToString(CultureInfo.InvariantCulture));
                Trace.WriteLine("\r\n");
                Trace.WriteLine("\r\n OS Version                 " + Environment.OSVersion);
                Trace.WriteLine("\r\n");
                Trace.WriteLine("\r\n Info Memory");
                Trace.WriteLine("\r\n Info Memory ");
                Trace.WriteLine("\r\n Virtual Memory                        : " + (ProcessInfo.VirtualMemorySize64 / 1024) + " KBytes of Memory.");
                Trace.WriteLine("\r\n MAX Virtual Memory                : " + (ProcessInfo.PeakVirtualMemorySize64 / 1024) + " KBytes of Memory.");
                Trace.WriteLine("\r\n PrivateMemory                        : " + (ProcessInfo.PrivateMemorySize64 / 1024) + " KBytes of Memory.");
                Trace.WriteLine("\r\n VirtualMemoryPagingFile            : " + (ProcessInfo.PagedMemorySize64 / 1024) + " KBytes of Memory.");
                Trace.WriteLine("\r\n MAXVirtualMemoryPagingFile    : " + (ProcessInfo.PeakPagedMemorySize64 / 1024) + " KBytes of Memory.");
                Trace.WriteLine("\r\n PageableSystemMemory                : " + (ProcessInfo.PagedSystemMemorySize64 / 1024) + " KBytes of Memory.");
                Trace.WriteLine("\r\n");
                Trace.WriteLine("==========================================================================");
            }
        }
        #endregion EndLogging
        #endregion Methods
    }
}
