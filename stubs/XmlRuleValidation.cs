// Stand-in for the node's rule checker (Node.Xml.XmlRuleValidation). The rule file:
//   <rules>
//     <dataSource name="codes" />
//     <rule context="/Facilities/Facility" test="string-length(Name) &gt; 0" message="A facility has no name." />
//     <lookup context="/Facilities/Facility" value="@state" dataSource="codes"
//             sql="SELECT code FROM state_code WHERE code = @value" message="Unknown state code." />
//   </rules>
// A rule fails when its test is false for a context node; a lookup fails when its query, with @value bound
// to the value at a context node, returns no row. Each failed rule gives its message once.
using System.Collections;
using System.Text;
using System.Xml.XPath;
using Node.Lib.Data;

namespace Node.Xml
{
    public class XmlRuleValidation
    {
        private XPathNavigator rules;
        private XPathNavigator input;
        private StringBuilder messages = new StringBuilder();

        public XmlRuleValidation(XPathDocument rules, XPathDocument input)
        {
            this.rules = rules.CreateNavigator();
            this.input = input.CreateNavigator();
            DBSource = new DataSourceTable();
            foreach (XPathNavigator source in this.rules.Select("/rules/dataSource"))
                DBSource[source.GetAttribute("name", "")] = null;
        }

        /// <summary>
        /// The adapters of the data sources that the rule file declares, by name.
        /// </summary>
        public Hashtable DBSource { get; private set; }

        public void Validates()
        {
            messages.Length = 0;
            foreach (XPathNavigator rule in rules.Select("/rules/rule | /rules/lookup"))
            {
                foreach (XPathNavigator context in input.Select(rule.GetAttribute("context", "")))
                {
                    if (!Passes(rule, context))
                    {
                        messages.AppendLine(rule.GetAttribute("message", ""));
                        break;
                    }
                }
            }
        }

        public string GetValidateMessage()
        {
            return messages.ToString();
        }

        private bool Passes(XPathNavigator rule, XPathNavigator context)
        {
            if (rule.Name == "rule")
                return (bool)context.Evaluate("boolean(" + rule.GetAttribute("test", "") + ")");

            Hashtable values = new Hashtable();
            values["value"] = (string)context.Evaluate("string(" + rule.GetAttribute("value", "") + ")");
            DBAdapter db = (DBAdapter)DBSource[rule.GetAttribute("dataSource", "")];
            return db.GetDataSet(rule.GetAttribute("sql", ""), values).Tables[0].Rows.Count > 0;
        }

        /// <summary>
        /// Keys is a copy, so that the values can be set while the keys are enumerated.
        /// </summary>
        private class DataSourceTable : Hashtable
        {
            public override ICollection Keys
            {
                get { return new ArrayList(base.Keys); }
            }
        }
    }
}
