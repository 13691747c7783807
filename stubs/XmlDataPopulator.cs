// Stand-in for the node's XML loader (Node.Xml.XmlDataPopulator). The settings file:
//   <populate>
//     <table name="facility" rows="/Facilities/Facility">
//       <column name="name" path="Name" />
//       <column name="batch" key="batch" />
//     </table>
//   </populate>
// Each node that a table's rows XPath selects is inserted as one row: a column takes the text at its path,
// relative to the node, or the value of its key among the pairs. All rows go in one transaction.
using System;
using System.Collections;
using System.Text;
using System.Xml;
using Node.Lib.Data;

namespace Node.Xml
{
    public class XmlDataPopulator
    {
        public readonly string SUCCESS = "SUCCESS";

        private XmlDocument settings = new XmlDocument();
        private XmlDocument data;
        private Hashtable pairs = new Hashtable();

        public XmlDataPopulator(string settings, XmlDocument data)
        {
            this.settings.LoadXml(settings);
            this.data = data;
        }

        public DBAdapter DB { get; set; }

        public void SetKeyValuePairs(Hashtable pairs)
        {
            this.pairs = pairs;
        }

        /// <summary>
        /// Returns SUCCESS when every row was written; otherwise the error's text, with the whole
        /// transaction rolled back.
        /// </summary>
        public string Convert()
        {
            DB.BeginTransaction();
            try
            {
                foreach (XmlElement table in settings.SelectNodes("/populate/table"))
                {
                    XmlNodeList columns = table.SelectNodes("column");
                    foreach (XmlNode row in data.SelectNodes(table.GetAttribute("rows")))
                    {
                        StringBuilder names = new StringBuilder();
                        StringBuilder places = new StringBuilder();
                        Hashtable values = new Hashtable();
                        for (int i = 0; i < columns.Count; i++)
                        {
                            XmlElement column = (XmlElement)columns[i];
                            names.Append(i == 0 ? "" : ", ").Append(column.GetAttribute("name"));
                            places.Append(i == 0 ? "" : ", ").Append("@p" + i);
                            if (column.HasAttribute("key"))
                                values["p" + i] = pairs[column.GetAttribute("key")];
                            else
                            {
                                XmlNode field = row.SelectSingleNode(column.GetAttribute("path"));
                                values["p" + i] = field == null ? null : field.InnerText;
                            }
                        }
                        DB.ExecuteNonQuery("INSERT INTO " + table.GetAttribute("name") + " (" + names + ") VALUES (" + places + ")", values);
                    }
                }
                DB.Commit();
                return SUCCESS;
            }
            catch (Exception ex)
            {
                DB.Rollback();
                return ex.Message;
            }
        }
    }
}
