/*
 * Turns an XML result file into an HTML report and opens it. GenerateHtmlReport makes a report
 * folder under the user's temp path and has CopyAccessoryFilesToTempFolder copy the stylesheet and
 * two images there from the install folder. It then loads that copied stylesheet, transforms the
 * XML into a fixed-name HTML file in the same folder, and opens the file with the shell's default
 * handler. Any exception along the way is logged through LogManager.WriteExceptionLog and
 * swallowed, so the caller never sees a failure.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Xml.Xsl;

namespace Evritor.UpgradeUtility
{
  public class HtmlReport
  {
    #region HTML report to show the result after firmware download

    /// <summary>
    /// The output file name is fixed, so each run overwrites the previous report in the same
    /// folder.
    /// </summary>
    public void GenerateHtmlReport(string tempXmlFile)
    {
      try
      {
        string ePackTempFolderName = "Evritor_Firmware_Report";

        string ePackTempDir = System.IO.Path.GetTempPath() + ePackTempFolderName;

        if (!System.IO.Directory.Exists(ePackTempDir))
        {
          System.IO.Directory.CreateDirectory(ePackTempDir);
        }

        // This must run before Load, because Load reads the stylesheet from the temp folder that
        // this call fills.
        CopyAccessoryFilesToTempFolder(ePackTempDir);

        XslCompiledTransform xslTransform = new XslCompiledTransform();

        xslTransform.Load(ePackTempDir + "\\Output.xslt");

        string htmlReportFile = ePackTempDir + "\\Evritor_Firmware_Tool_Report.html";

        // The transform reads the XML from the given path and writes the HTML to the output path.
        xslTransform.Transform(tempXmlFile, htmlReportFile);

        // Launch the HTML report in the shell's default handler.
        Process.Start(new ProcessStartInfo(htmlReportFile) { UseShellExecute = true });

      }
      catch (Exception ex)
      {
        // Only the message is logged, not the stack trace.
        LogManager.WriteExceptionLog(ex.Message);
        return;
      }
    }


    /// <summary>
    /// Each copy overwrites any file already at the target. A missing source file throws here, and
    /// GenerateHtmlReport's catch handles it.
    /// </summary>
    private void CopyAccessoryFilesToTempFolder(string ePackTempTargetDir)
    {
      string sourceFilePath;

      string destinationFilePath = string.Empty;

      string ePackSourceFolder = string.Empty;

      // which OS we are running... XSLT file is stored in these predefined path in setup machine during installation.

      if (Environment.Is64BitOperatingSystem)
        ePackSourceFolder = @"C:\Program Files (x86)\Zallanex Electric\Evritor Firmware Management Tool";
      else
        ePackSourceFolder = @"C:\Program Files\Zallanex Electric\Evritor Firmware Management Tool";


      string OutputxsltSourceFilePath = ePackSourceFolder + @"\output.xslt";

      destinationFilePath = ePackTempTargetDir + @"\output.xslt";

      // Copy OutputXsltFile
      File.Copy(OutputxsltSourceFilePath, destinationFilePath, true);


      sourceFilePath = ePackSourceFolder + @"\Resources\Images\epack.jpg";

      destinationFilePath = ePackTempTargetDir + "\\epack.jpg";

      // Copy Epack logo
      File.Copy(sourceFilePath, destinationFilePath, true);

      sourceFilePath = ePackSourceFolder + @"\Resources\Images\Evritorlogo.png";

      destinationFilePath = ePackTempTargetDir + "\\Eurothermlogo.png";

      // Copy Evritor logo
      File.Copy(sourceFilePath, destinationFilePath, true);

    }

    #endregion
  }
}
