// Stand-in for the node's Web1 client (Node.Core.API.NodeRequestor): it calls the stand-in node kept for
// its URL instead of a remote server.
using Node.Core.Document;

namespace Node.Core.API
{
    public class NodeRequestor
    {
        private StandInNode node;

        public NodeRequestor(string url)
        {
            node = new StandInNode(url);
        }

        public string Authenticate(string user, string password, string authenticationMethod)
        {
            return node.Authenticate(user, password);
        }

        public string Query(string token, string request, string rowId, string maxRows, string[] parameters)
        {
            return node.Query(token, "", request, rowId, maxRows, null, parameters);
        }

        public string Submit(string token, string transactionId, string dataflow, NodeDocument[] documents)
        {
            return node.Submit(token, transactionId, documents);
        }

        public string Solicit(string token, string returnUrl, string request, string[] parameters)
        {
            return node.Solicit(token, "", request, null, parameters);
        }

        public string GetStatus(string token, string transactionId)
        {
            return node.GetStatus(token, transactionId);
        }

        public NodeDocument[] Download(string token, string transactionId, string dataflow, NodeDocument[] documents)
        {
            return node.Download(token, transactionId);
        }
    }
}
