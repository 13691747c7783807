// Stand-in for the node's Web2 client (Node.Core2.Requestor: NetworkNode2, NodeRequestor and the message
// types they carry) and for the web service base it derives from (Microsoft.Web.Services3), which no
// registry serves. The client calls the stand-in node kept for its URL instead of a remote server.
using System;
using System.Linq;
using Node.Core.API;
using Node.Core.Document;

namespace Microsoft.Web.Services3
{
    /// <summary>
    /// Url and RequireMtom are only stored values in this stub. In WSE 3.0 this class derives from
    /// SoapHttpClientProtocol and these properties direct the SOAP calls it sends.
    /// </summary>
    public class WebServicesClientProtocol
    {
        public string Url { get; set; }
        public bool RequireMtom { get; set; }
    }
}

namespace Node.Core2.Requestor
{
    public class Authenticate
    {
        public string userId;
        public string credential;
        public string authenticationMethod;
        public string domain;
    }

    public class AuthenticateResponse
    {
        public string securityToken;
    }

    public class NodePing
    {
        public string hello;
    }

    public class NodePingResponse
    {
        public string @return;
    }

    public class ParameterType
    {
        public string parameterName;
        public string Value;
    }

    public class Query
    {
        public string securityToken;
        public string dataflow;
        public string request;
        public string rowId;
        public string maxRows;
        public ParameterType[] parameters;
    }

    public class Solicit
    {
        public string securityToken;
        public string dataflow;
        public string request;
        public ParameterType[] parameters;
    }

    public enum NotificationTypeCode
    {
        SMTP
    }

    public class NotificationURIType
    {
        public NotificationTypeCode notificationType;
        public string Value;
    }

    public class AttachmentType
    {
        public byte[] Value;
    }

    public class NodeDocumentType
    {
        public string documentName;
        public string documentFormat;
        public AttachmentType documentContent;
    }

    public class Submit
    {
        public string securityToken;
        public string transactionId;
        public string dataflow;
        public string flowOperation;
        public NodeDocumentType[] documents;
        public NotificationURIType[] notificationURI;
    }

    public enum TransactionStatusCode
    {
        Received,
        Processing,
        Completed,
        Failed
    }

    public class StatusResponseType
    {
        public string transactionId;
        public TransactionStatusCode status;
    }

    public class GetStatus
    {
        public string securityToken;
        public string transactionId;
    }

    public class Download
    {
        public string securityToken;
        public string transactionId;
        public string dataflow;
        public NodeDocumentType[] documents;
    }

    public class NetworkNode2 : Microsoft.Web.Services3.WebServicesClientProtocol
    {
        private StandInNode Node
        {
            get { return new StandInNode(Url); }
        }

        public NodePingResponse NodePing(NodePing ping)
        {
            NodePingResponse response = new NodePingResponse();
            response.@return = ping.hello;
            return response;
        }

        public AuthenticateResponse Authenticate(Authenticate authenticate)
        {
            AuthenticateResponse response = new AuthenticateResponse();
            response.securityToken = Node.Authenticate(authenticate.userId, authenticate.credential);
            return response;
        }

        public string Query(Query query)
        {
            return Node.Query(query.securityToken, query.dataflow, query.request, query.rowId, query.maxRows,
                query.parameters.Select(p => p.parameterName).ToArray(), query.parameters.Select(p => p.Value).ToArray());
        }

        public StatusResponseType Submit(Submit submit)
        {
            NodeDocument[] documents = submit.documents.Select(d => new NodeDocument { name = d.documentName, type = d.documentFormat, content = d.documentContent.Value }).ToArray();
            return Status(Node.Submit(submit.securityToken, submit.transactionId, documents), TransactionStatusCode.Received);
        }

        public StatusResponseType Solicit(Solicit solicit)
        {
            return Status(Node.Solicit(solicit.securityToken, solicit.dataflow, solicit.request,
                solicit.parameters.Select(p => p.parameterName).ToArray(), solicit.parameters.Select(p => p.Value).ToArray()), TransactionStatusCode.Received);
        }

        public StatusResponseType GetStatus(GetStatus getStatus)
        {
            string status = Node.GetStatus(getStatus.securityToken, getStatus.transactionId);
            return Status(getStatus.transactionId, (TransactionStatusCode)Enum.Parse(typeof(TransactionStatusCode), status));
        }

        public NodeDocumentType[] Download(Download download)
        {
            return NodeRequestor.Convert(Node.Download(download.securityToken, download.transactionId));
        }

        private static StatusResponseType Status(string transactionId, TransactionStatusCode status)
        {
            StatusResponseType response = new StatusResponseType();
            response.transactionId = transactionId;
            response.status = status;
            return response;
        }
    }

    public class NodeRequestor : NetworkNode2
    {
        public NodeRequestor(string url)
        {
            Url = url;
        }

        public static NodeDocumentType[] Convert(NodeDocument[] documents)
        {
            return documents.Select(d => new NodeDocumentType { documentName = d.name, documentFormat = d.type, documentContent = new AttachmentType { Value = d.content } }).ToArray();
        }
    }
}
