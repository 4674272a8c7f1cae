// Stands in for ADO's Recordset (a Windows COM runtime): an in-memory recordset that is saved in
// ADO's XML persistence format.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace ADODB
{
    /// <summary>
    /// Holds appended field definitions and added rows in memory: AddNew clears every field's
    /// Value, the caller then sets values, Update copies them as a new row, and Save writes the
    /// schema and then each row, leaving out null values.
    /// </summary>
    public enum CursorLocationEnum { adUseClient = 3 }
    public enum CursorTypeEnum { adOpenUnspecified = -1, adOpenDynamic = 2 }
    public enum LockTypeEnum { adLockUnspecified = -1, adLockOptimistic = 3 }
    public enum DataTypeEnum { adInteger = 3, adVarChar = 200 }
    public enum FieldAttributeEnum { adFldUnspecified = -1 }
    public enum PersistFormatEnum { adPersistXML = 1 }

    public class Field
    {
        internal String Name;
        internal DataTypeEnum Type;
        internal int DefinedSize;
        // The value of the row being added.
        public Object Value { get; set; }
    }

    public class Fields
    {
        internal readonly List<Field> List = new List<Field>();

        /// <summary>
        /// An unknown name gives null in this stub, unlike ADO, which raises an error.
        /// </summary>
        public Field this[String Name]
        {
            get { return List.Find(f => f.Name == Name); }
        }

        /// <summary>
        /// Attrib and FieldValue are ignored here, unlike ADO, which applies them to the new field.
        /// </summary>
        public void Append(String Name, DataTypeEnum Type, int DefinedSize, FieldAttributeEnum Attrib, Object FieldValue)
        {
            List.Add(new Field { Name = Name, Type = Type, DefinedSize = DefinedSize });
        }
    }

    public class Recordset
    {
        private readonly List<Object[]> rows = new List<Object[]>();

        public Object ActiveConnection { get; set; }
        public CursorLocationEnum CursorLocation { get; set; }
        public CursorTypeEnum CursorType { get; set; }
        public LockTypeEnum LockType { get; set; }
        public Fields Fields { get; } = new Fields();

        // Without a source there is nothing to read: the recordset stays built from its appended fields.
        public void Open(Object Source, Object ActiveConnection, CursorTypeEnum CursorType, LockTypeEnum LockType, int Options)
        {
        }

        public void AddNew(Object FieldList, Object Values)
        {
            foreach (Field field in Fields.List)
                field.Value = null;
        }

        /// <summary>
        /// Update's arguments are ignored here, unlike ADO, which assigns them to the current row
        /// before saving it.
        /// </summary>
        public void Update(Object Fields, Object Values)
        {
            rows.Add(this.Fields.List.ConvertAll(f => f.Value).ToArray());
        }

        public void Save(Object Destination, PersistFormatEnum PersistFormat)
        {
            const String s = "uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882";
            const String dt = "uuid:C2F41010-65B3-11d1-A29F-00AA00C14882";
            const String rs = "urn:schemas-microsoft-com:rowset";
            const String z = "#RowsetSchema";
            XmlWriterSettings settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true, OmitXmlDeclaration = true, CloseOutput = true };
            // Like ADO, Save refuses to overwrite an existing file.
            using (XmlWriter writer = XmlWriter.Create(new FileStream((String)Destination, FileMode.CreateNew), settings))
            {
                writer.WriteStartElement("xml");
                writer.WriteAttributeString("xmlns", "s", null, s);
                writer.WriteAttributeString("xmlns", "dt", null, dt);
                writer.WriteAttributeString("xmlns", "rs", null, rs);
                writer.WriteAttributeString("xmlns", "z", null, z);

                writer.WriteStartElement("Schema", s);
                writer.WriteAttributeString("id", "RowsetSchema");
                writer.WriteStartElement("ElementType", s);
                writer.WriteAttributeString("name", "row");
                writer.WriteAttributeString("content", "eltOnly");
                for (int i = 0; i < Fields.List.Count; i++)
                {
                    Field field = Fields.List[i];
                    bool isInt = field.Type == DataTypeEnum.adInteger;
                    writer.WriteStartElement("AttributeType", s);
                    writer.WriteAttributeString("name", field.Name);
                    writer.WriteAttributeString("number", rs, (i + 1).ToString(CultureInfo.InvariantCulture));
                    writer.WriteStartElement("datatype", s);
                    writer.WriteAttributeString("type", dt, isInt ? "int" : "string");
                    writer.WriteAttributeString("maxLength", dt, isInt ? "4" : field.DefinedSize.ToString(CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                writer.WriteStartElement("extends", s);
                writer.WriteAttributeString("type", "rs:rowbase");
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();

                writer.WriteStartElement("data", rs);
                foreach (Object[] row in rows)
                {
                    writer.WriteStartElement("row", z);
                    for (int i = 0; i < row.Length; i++)
                    {
                        if (row[i] != null)
                            writer.WriteAttributeString(Fields.List[i].Name, System.Convert.ToString(row[i], CultureInfo.InvariantCulture));
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
    }
}
