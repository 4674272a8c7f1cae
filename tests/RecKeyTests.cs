/*
 * Exercises RecKey.ConvertToVNXML, which turns a key-recovery XML report into an ADO-style rowset
 * file. The first test reads the saved schema and rows back through the rowset namespaces and
 * checks which report entries become rows. The second sends the output into a missing directory
 * and expects the failure to reach standard error rather than escape as an exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace JaldaVia.Tests
{
    public class RecKeyTests
    {
        [Fact]
        public void ConvertsSerialKeysOfNamedComputersIntoRows()
        {
            XmlDocument report = new XmlDocument();
            // Per the expected rows below, only SERIAL and partial_serial entries with both a name
            // and a value become rows, and nested Data elements count. The computer with an empty
            // name contributes nothing.
            report.LoadXml(
                "<RecoverKeys>" +
                "<Computer computerName='PC1'><Scan>" +
                "<Data typeInternal='SERIAL' name='Editor &amp; Co' value='K-1'/>" +
                "<Data typeInternal='partial_serial' name='Viewer' value='K-2'/>" +
                "<Data typeInternal='PRODUCT_ID' name='Other' value='K-3'/>" +
                "<Data typeInternal='SERIAL' name='' value='K-4'/>" +
                "<Data typeInternal='SERIAL' name='NoValue'/>" +
                "<Group><Data typeInternal='SERIAL' name='Nested' value='K-6'/></Group>" +
                "</Scan></Computer>" +
                "<Computer computerName=''><Scan><Data typeInternal='SERIAL' name='Unnamed' value='K-7'/></Scan></Computer>" +
                "</RecoverKeys>");
            String output = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                // Save opens with FileMode.CreateNew, so the file can only be read back as a
                // rowset if the conversion first removes this one.
                File.WriteAllText(output, "<old/>");
                new RecKey().ConvertToVNXML(report, output);

                XmlDocument saved = new XmlDocument();
                saved.Load(output);
                // These prefixes map to the same URIs that Save declares, so the XPath queries
                // below match the written elements.
                XmlNamespaceManager ns = new XmlNamespaceManager(saved.NameTable);
                ns.AddNamespace("s", "uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882");
                ns.AddNamespace("dt", "uuid:C2F41010-65B3-11d1-A29F-00AA00C14882");
                ns.AddNamespace("rs", "urn:schemas-microsoft-com:rowset");
                ns.AddNamespace("z", "#RowsetSchema");

                var fields = saved.SelectNodes("/xml/s:Schema/s:ElementType/s:AttributeType", ns).Cast<XmlElement>();
                Assert.Equal(new[] { "Application_Name", "License_Key", "Device_Name", "tSID" }, fields.Select(f => f.GetAttribute("name")));
                Assert.Equal("int", saved.SelectSingleNode("//s:AttributeType[@name='tSID']/s:datatype/@dt:type", ns).Value);

                var rows = saved.SelectNodes("/xml/rs:data/z:row", ns).Cast<XmlElement>().Select(r =>
                    String.Join("|", r.GetAttribute("Application_Name"), r.GetAttribute("License_Key"), r.GetAttribute("Device_Name"), r.GetAttribute("tSID")));
                // tSID numbers the kept rows 1, 2 and 3, and the escaped ampersand comes back
                // decoded.
                Assert.Equal(new[] { "Editor & Co|K-1|PC1|1", "Viewer|K-2|PC1|2", "Nested|K-6|PC1|3" }, rows);
            }
            finally
            {
                File.Delete(output);
            }
        }

        [Fact]
        public void LogsAndSwallowsAFailedSave()
        {
            XmlDocument report = new XmlDocument();
            report.LoadXml("<RecoverKeys><Computer computerName='PC1'><Scan><Data typeInternal='SERIAL' name='A' value='K'/></Scan></Computer></RecoverKeys>");
            // The GUID directory is never created, so opening the file throws
            // DirectoryNotFoundException.
            String output = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "out.xml");
            TextWriter stderr = Console.Error;
            StringWriter captured = new StringWriter();
            // MqEventLog.LogError writes the exception text to standard error, so capturing it
            // shows what was logged.
            Console.SetError(captured);
            try
            {
                new RecKey().ConvertToVNXML(report, output);
            }
            finally
            {
                Console.SetError(stderr);
            }
            Assert.False(File.Exists(output));
            // Exception.ToString begins with the exception's full type name, which this substring
            // matches.
            Assert.Contains("DirectoryNotFoundException", captured.ToString());
        }
    }
}
