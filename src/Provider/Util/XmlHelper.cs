using System;
using System.Xml;

namespace Provider.Util
{
    /// <summary>
    /// Writes the configuration file: sections of tables of rows of named strings.
    /// </summary>
    public class XmlHelper
    {
        private XmlWriter writer;

        /// <summary>
        /// Creates the file and opens its root element.
        /// </summary>
        /// <returns>0, or 1 when the file can't be created</returns>
        public int CreateXml(string path)
        {
            try
            {
                writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
            writer.WriteStartDocument();
            writer.WriteStartElement("Configuration");
            return 0;
        }

        public void CreateSection(string name)
        {
            writer.WriteStartElement("Section");
            writer.WriteAttributeString("Name", name);
        }

        public void CloseSection()
        {
            writer.WriteEndElement();
        }

        public void CreateTable(string name)
        {
            writer.WriteStartElement("Table");
            writer.WriteAttributeString("Name", name);
        }

        /// <summary>
        /// Puts the column count on the table just opened.
        /// </summary>
        public void InsertCols(int count)
        {
            writer.WriteAttributeString("Cols", count.ToString());
        }

        public void CloseTable()
        {
            writer.WriteEndElement();
        }

        public void CreateRow(string key)
        {
            writer.WriteStartElement("Row");
            writer.WriteAttributeString("Key", key);
        }

        public void CloseRow()
        {
            writer.WriteEndElement();
        }

        public void InsertSTR(string name, string value)
        {
            writer.WriteStartElement("STR");
            writer.WriteAttributeString("Name", name);
            writer.WriteString(value);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Ends every element still open and closes the file; does nothing when no file was opened.
        /// </summary>
        public void CloseXml()
        {
            if (writer == null)
            {
                return;
            }
            writer.WriteEndDocument();
            writer.Close();
            writer = null;
        }
    }
}
