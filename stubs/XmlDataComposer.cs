// Stand-in for the node's XML composer (Node.Xml.XmlDataComposer). The mapper file:
//   <mapper>
//     <map node="/Facilities/Facility" sql="SELECT name, city FROM facility WHERE state = @state" />
//   </mapper>
// Each row of a map's query fills a copy of the template node that the XPath names: the child elements
// and attributes named like the columns take the row's values. The copies replace the template node.
using System.Collections;
using System.Data;
using System.Xml;
using Node.Lib.Data;

namespace Node.Xml
{
    public class XmlDataComposer
    {
        private XmlDocument mapper = new XmlDocument();
        private XmlDocument template;

        public XmlDataComposer(string mapper, XmlDocument template)
        {
            this.mapper.LoadXml(mapper);
            this.template = template;
        }

        public DBAdapter DB { get; set; }

        /// <summary>
        /// The values that the queries' @names are bound from.
        /// </summary>
        public Hashtable KeyValues { get; set; }

        public string Generate()
        {
            foreach (XmlElement map in mapper.SelectNodes("/mapper/map"))
            {
                XmlNode node = template.SelectSingleNode(map.GetAttribute("node"));
                if (node == null)
                    throw new XmlException("The template has no node '" + map.GetAttribute("node") + "'.");

                DataTable table = DB.GetDataSet(map.GetAttribute("sql"), KeyValues).Tables[0];
                foreach (DataRow row in table.Rows)
                {
                    XmlNode copy = node.CloneNode(true);
                    foreach (XmlNode field in copy.SelectNodes("* | @*"))
                    {
                        // The columns are found by name regardless of case.
                        DataColumn column = table.Columns[field.Name];
                        if (column != null)
                            field.InnerText = string.Concat(row[column]);
                    }
                    node.ParentNode.InsertBefore(copy, node);
                }
                node.ParentNode.RemoveChild(node);
            }
            return template.OuterXml;
        }
    }
}
