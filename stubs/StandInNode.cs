// A plain stand-in for the remote nodes that both requestors (Web1 and Web2) call: these machines have no
// such server. Each node URL's state is a folder under NodeDataFolder, with a folder per transaction that
// holds its documents (in a subfolder per document type) and its status beside it in "<id>.status".
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Node.Core.Document;

namespace Node.Core.API
{
    internal class StandInNode
    {
        private string folder;

        public StandInNode(string url)
        {
            folder = Phrase.DataFolder("Nodes", Uri.EscapeDataString(url));
        }

        public string Authenticate(string user, string password)
        {
            if (string.IsNullOrWhiteSpace(user) || string.IsNullOrWhiteSpace(password))
                throw new UnauthorizedAccessException("The node refuses a blank user or password.");
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Keeps the documents under the transaction id given, or a new one. The status is Failed
        /// when a document typed XML is not well-formed XML, otherwise Completed.
        /// </summary>
        public string Submit(string token, string transactionId, NodeDocument[] documents)
        {
            CheckToken(token);
            if (string.IsNullOrEmpty(transactionId))
                transactionId = "_" + Guid.NewGuid();
            string status = "Completed";
            foreach (NodeDocument doc in documents)
            {
                string typeFolder = Path.Combine(folder, transactionId, doc.type);
                Directory.CreateDirectory(typeFolder);
                File.WriteAllBytes(Path.Combine(typeFolder, doc.name), doc.content);
                if (doc.type.ToUpper() == "XML" && !IsWellFormed(doc.content))
                    status = "Failed";
            }
            File.WriteAllText(Path.Combine(folder, transactionId + ".status"), status);
            return transactionId;
        }

        /// <summary>
        /// Answers with what it received; the parameters are listed by name when names are given,
        /// else by position.
        /// </summary>
        public string Query(string token, string dataflow, string request, string rowId, string maxRows, string[] names, string[] values)
        {
            CheckToken(token);
            XElement result = new XElement("QueryResult", new XAttribute("dataflow", dataflow), new XAttribute("request", request),
                new XAttribute("rowId", rowId), new XAttribute("maxRows", maxRows));
            for (int i = 0; i < values.Length; i++)
                result.Add(new XElement("parameter", names == null ? new XAttribute("position", i + 1) : new XAttribute("name", names[i]), values[i]));
            return result.ToString();
        }

        /// <summary>
        /// Keeps the answer that Query gives as a new transaction and returns its id.
        /// </summary>
        public string Solicit(string token, string dataflow, string request, string[] names, string[] values)
        {
            NodeDocument answer = new NodeDocument();
            answer.name = "result.xml";
            answer.type = "XML";
            answer.content = System.Text.Encoding.UTF8.GetBytes(Query(token, dataflow, request, "0", "-1", names, values));
            return Submit(token, null, new NodeDocument[] { answer });
        }

        public string GetStatus(string token, string transactionId)
        {
            CheckToken(token);
            string file = Path.Combine(folder, transactionId + ".status");
            if (!File.Exists(file))
                throw new ArgumentException("The node has no transaction '" + transactionId + "'.");
            return File.ReadAllText(file);
        }

        public NodeDocument[] Download(string token, string transactionId)
        {
            GetStatus(token, transactionId);
            string transactionFolder = Path.Combine(folder, transactionId);
            return Directory.GetFiles(transactionFolder, "*", SearchOption.AllDirectories).Select(file => new NodeDocument
            {
                name = Path.GetFileName(file),
                type = Path.GetDirectoryName(file) == transactionFolder ? "" : Path.GetFileName(Path.GetDirectoryName(file)),
                content = File.ReadAllBytes(file)
            }).ToArray();
        }

        private static void CheckToken(string token)
        {
            if (string.IsNullOrEmpty(token))
                throw new UnauthorizedAccessException("The node refuses a call without a security token.");
        }

        private static bool IsWellFormed(byte[] content)
        {
            try
            {
                new XmlDocument().Load(new MemoryStream(content));
                return true;
            }
            catch (XmlException)
            {
                return false;
            }
        }
    }
}
