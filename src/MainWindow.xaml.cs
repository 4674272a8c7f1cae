/*
 * Turns a key-recovery document into a persisted ADO recordset of license keys.
 * RecKey.ConvertToVNXML walks Computer, Scan and Data elements. It keeps Data entries whose
 * typeInternal passes IsTypeToImport and whose name, value and computer name are all non-empty,
 * and adds one row per entry to an in-memory recordset. The recordset is then saved as ADO XML to
 * the given path. MainWindow only loads its XAML.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using ADODB;
using MqUtilsNET;

namespace JaldaVia
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }

    class RecKey
    {
        /// <summary>
        /// Column names of the output recordset; they are also the keys used to set each row's
        /// values.
        /// </summary>
        static String FLD_APPLICATION_NAME = "Application_Name";
        static String FLD_LICENSE_KEY      = "License_Key";
        static String FLD_DEVICE_NAME      = "Device_Name";
        static String FLD_SID              = "tSID";

        public void ConvertToVNXML(XmlDocument file, String outputFileName)
        {
            try
            {
                //Get a list of Computer tags
                XmlNodeList xmlComputerListTag = file.GetElementsByTagName("Computer");

                // ActiveConnection null with a client-side cursor builds a disconnected recordset
                // that lives only in memory, so no database is involved.
                ADODB.Recordset recordset = new ADODB.Recordset();
                recordset.ActiveConnection = null;
                recordset.CursorLocation = ADODB.CursorLocationEnum.adUseClient;
                recordset.CursorType = ADODB.CursorTypeEnum.adOpenDynamic;
                recordset.LockType = ADODB.LockTypeEnum.adLockOptimistic;

                //Create field names in Recordset
                recordset.Fields.Append(FLD_APPLICATION_NAME, ADODB.DataTypeEnum.adVarChar, 255, ADODB.FieldAttributeEnum.adFldUnspecified, Type.Missing);
                recordset.Fields.Append(FLD_LICENSE_KEY,      ADODB.DataTypeEnum.adVarChar, 255, ADODB.FieldAttributeEnum.adFldUnspecified, Type.Missing);
                recordset.Fields.Append(FLD_DEVICE_NAME,      ADODB.DataTypeEnum.adVarChar, 255, ADODB.FieldAttributeEnum.adFldUnspecified, Type.Missing);
                recordset.Fields.Append(FLD_SID,              ADODB.DataTypeEnum.adInteger,  10, ADODB.FieldAttributeEnum.adFldUnspecified, Type.Missing);

                // Fields must be appended before this Open; with no source or connection it opens
                // the empty fabricated recordset, ready for AddNew.
                recordset.Open(System.Type.Missing, System.Type.Missing, ADODB.CursorTypeEnum.adOpenUnspecified, ADODB.LockTypeEnum.adLockUnspecified, -1);

                // Numbers only rows actually written: if the second of three Data elements is
                // skipped, the two rows get 1 and 2.
                int sID = 1;//service internal id

                //Iterate through Computer tags
                foreach (XmlElement xmlComputerTag in xmlComputerListTag)
                {
                    // GetElementsByTagName matches descendants at any depth, not just direct
                    // children.
                    XmlNodeList xmlScanListTag = xmlComputerTag.GetElementsByTagName("Scan");
                    foreach (XmlElement xmlScanTag in xmlScanListTag)
                    {
                        XmlNodeList xmlDataListTag = xmlScanTag.GetElementsByTagName("Data");
                        foreach (XmlElement xmlDataTag in xmlDataListTag)
                        {
                            String sInternalType = xmlDataTag.GetAttribute("typeInternal");
                            String sAppName      = xmlDataTag.GetAttribute("name");
                            String sLicenseKey   = xmlDataTag.GetAttribute("value");
                            String sDeviceName   = xmlComputerTag.GetAttribute("computerName");
                            if (IsTypeToImport(sInternalType))
                            {
                                // GetAttribute returns an empty string for a missing attribute, so
                                // this also drops entries lacking any of the three.
                                if (sAppName != "" && sLicenseKey != "" && sDeviceName != "") 
                                {
                                    // AddNew starts a row, the field assignments fill it and
                                    // Update commits it; sID advances only after the commit.
                                    recordset.AddNew(Type.Missing, Type.Missing);
                                    recordset.Fields[FLD_APPLICATION_NAME].Value = sAppName;
                                    recordset.Fields[FLD_LICENSE_KEY].Value = sLicenseKey;
                                    recordset.Fields[FLD_DEVICE_NAME].Value = sDeviceName;
                                    recordset.Fields[FLD_SID].Value = sID;
                                    recordset.Update(Type.Missing, Type.Missing);
                                    sID++;
                                }
                            }
                        }
                    }
                }

                // ADO's Save fails on an existing file, so the previous output is removed first.
                System.IO.File.Delete(outputFileName);

                recordset.Save(outputFileName, ADODB.PersistFormatEnum.adPersistXML);

            }
            catch (Exception ex)
            {
                // The exception is swallowed, so the caller cannot tell whether the output was
                // written.
                MqEventLog.LogError(ex);
            }
        }

        /// <summary>
        /// True only for SERIAL or PARTIAL_SERIAL in any letter case: "serial" passes, while
        /// "SERIALS" and an empty string fail.
        /// </summary>
        private Boolean IsTypeToImport(String sInternalType)
        {
            Boolean bOK = false;
            if (sInternalType.Equals("SERIAL", StringComparison.InvariantCultureIgnoreCase))
            {
                bOK = true;
            }
            else if (sInternalType.Equals("PARTIAL_SERIAL", StringComparison.InvariantCultureIgnoreCase))
            {
                bOK = true;
            }
            return bOK;
        }
    }
}
