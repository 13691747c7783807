// Stand-in for the node's document (Node.Core.Document.NodeDocument): a name, a type such as XML or FLAT,
// and the content.
namespace Node.Core.Document
{
    public class NodeDocument
    {
        public string name;
        public string type;
        public byte[] content;
    }
}
