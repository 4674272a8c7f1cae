/*
 * Runs at startup to convert a key-recovery XML file into an installation-keys file in the same
 * import folder, then ends the application. When the folder exists, it loads RecKeysOut.xml,
 * checks the root element and hands the document to RecKey.ConvertToVNXML, which writes
 * VecInstallKeysSrc.xml; a missing folder is only logged.
 */
using System;
using System.Windows;
using System.Xml;
using System.IO;
using System.Xml.XPath;
using MqUtilsNET;

namespace JaldaVia
{
    public partial class App : Application
    {
        private void App_Startup(object sender, StartupEventArgs e)
        {
            // The trailing backslash matters because file names are appended by plain
            // concatenation.
            String sPath = @"%ProgramFiles(x86)%\Vector\ConnectServer\Import\ExternalData\Installations - Keys\";
            sPath = Environment.ExpandEnvironmentVariables(sPath);
            if (Directory.Exists(sPath))
            {
                XmlDocument fXml = new XmlDocument();
                // With no resolver, Load does not fetch external DTDs or entities.
                fXml.XmlResolver = null;
                String sInputFile = "RecKeysOut.xml";
                String sOutputFile = "VecInstallKeysSrc.xml";
                sOutputFile = sPath + sOutputFile;
                try
                {
                    //Load a Key Recover document
                    fXml.Load(sPath + sInputFile);

                    // A root element with any other name exits without writing output.
                    if (fXml.DocumentElement.Name == "RecoverKeys")
                    {
                        RecKey recKey = new RecKey();
                        recKey.ConvertToVNXML(fXml, sOutputFile);
                    }
                }
                catch (Exception ex)
                {
                    // A missing or malformed input file is logged, and the app still shuts down.
                    MqEventLog.LogError(ex);
                }
            }
            else
            {
                MqEventLog.LogInformation("Path does not exist:" + sPath, MqEventLog.EventLogLevel.logDEBUG_3);
            }
            // Reached on every path, so the application always exits after one attempt.
            Shutdown();
        }
    }
}
