/*
 * Calls a remote node's web services using the method named by "webMethod": Query, Submit or
 * Solicit. Each method has two forms chosen by "nodeVersion": Web1 uses the Node.Core.API
 * requestor with string arguments, and Web2 uses the Node.Core2 requestor with request objects.
 * Each call first gets a security token, either by authenticating with the configured user,
 * password, method and domain or, for submits using the TOKEN method, by reusing the operation
 * log's token. Parameters that are not used by name are passed on as query parameters. Submits
 * wrap the source as documents and record the transaction in the operation manager database.
 */
using System;
using System.Collections.Generic;
using System.Text;

using DataFlow.Component.Interface;
using Node.Core.Data.Interfaces;
using Node.Core.Biz.Objects;
using Node.Core.Document;
using Node.Core2.Requestor;

namespace DataFlow.PlugIn.Common
{
    public class NodeWebServices : BaseComponent, IActionComponent
    {
        public NodeWebServices()
        {
        }

        #region IActionComponent Members

        public IActionParameter Execute(List<IActionParameter> input, IActionOperationLog opLog)
        {
            // Set when the Web2 ping fails; it turns on RequireMtom for the requestor that makes
            // the actual call.
            bool directAttachment = false;
            ActionOperationLog = opLog;
            InputParameter = input;

            bool sendBackTransID = false;

            try
            {
                // Each lookup ignores case and returns null when the parameter is absent.
                IActionParameter source = GetActionParameter(input, "source");
                IActionParameter nodeURI = GetActionParameter(input, "nodeURI");
                IActionParameter nodeVersion = GetActionParameter(input, "nodeVersion");
                IActionParameter webMethod = GetActionParameter(input, "webMethod");
                IActionParameter authUser = GetActionParameter(input, "authUser");
                IActionParameter authPassword = GetActionParameter(input, "authPassword");
                IActionParameter authMethod = GetActionParameter(input, "authMethod");
                IActionParameter authDomain = GetActionParameter(input, "authDomain");
                IActionParameter dataflow = GetActionParameter(input, "dataflow");
                IActionParameter request = GetActionParameter(input, "request");
                IActionParameter rowID = GetActionParameter(input, "rowID");
                IActionParameter maxRows = GetActionParameter(input, "maxRows");
                IActionParameter flowOperation = GetActionParameter(input, "flowOperation");
                IActionParameter filename = GetActionParameter(input, "filename");
                                
                // Only these five are required. A missing optional parameter reads as an empty
                // string, because GetValue returns null and Convert.ToString turns null into an
                // empty string.
                if (nodeURI == null || nodeVersion == null || webMethod == null || authUser == null || authPassword == null)
                    throw new Exception("Can't find the proper setting for NodeWebServices!");
                
                string nodeURIStr = Convert.ToString(GetValue(nodeURI));
                string webMethodStr = Convert.ToString(GetValue(webMethod)).ToUpper();
                string nodeVersionStr = Convert.ToString(GetValue(nodeVersion)).ToUpper();
                string authMethodStr = Convert.ToString(GetValue(authMethod));

                // A solicit operation that is set to submit, with an empty node URI and TOKEN
                // authentication, stops here with a success log and a null result, without
                // contacting any node.
                if (opLog.WebService == OperationWebMethod.Solicit && webMethodStr == OperationWebMethod.Submit.ToString() && nodeURIStr.Trim().Equals("")
                    && authMethodStr.ToUpper() == "TOKEN")
                {
                    WriteLog("The calling Node Webservices process is done.");
                    return null;
                }

                // For Web2, a separate requestor pings the node first. If the ping throws, the
                // exception is swallowed and MTOM is required for the calls below.
                if(nodeVersionStr == OperationVersion.Web2.ToString())
                {
                    NodeRequestor reqtemp = new NodeRequestor(nodeURIStr);
                    NodePing nodePing = new NodePing();
                    nodePing.hello = "hello";
                    try
                    {

                        reqtemp.NodePing(nodePing);
                    }
                    catch (Exception)
                    {
                        directAttachment = true;
                    }
                }
                // Checked once here, but only the Submit branch uses it.
                sendBackTransID = sendTransIDforSubmitOperation(input);
                if (webMethodStr == OperationWebMethod.Query.ToString())
                {
                    // Every input entry except the named settings is forwarded as a query
                    // parameter, in input order. Unlike the Solicit branch, "filename" is not
                    // excluded here, and "sendTransID" is forwarded as well.
                    List<IActionParameter> parameters = new List<IActionParameter>();
                    foreach (IActionParameter par in input)
                    {
                        if (par != source && par != nodeURI && par != nodeVersion && 
                            par != webMethod && par != authUser && par != authPassword    &&
                            par != authMethod && par != authDomain &&
                            par != dataflow && par != request && par != rowID && 
                            par != maxRows && par != flowOperation)
                            parameters.Add(par);
                    }

                    if (nodeVersionStr == OperationVersion.Web1.ToString())
                    {
                        Node.Core.API.NodeRequestor req = new Node.Core.API.NodeRequestor(nodeURIStr);
                        // The Web1 token is used for this one call only and is not stored.
                        string userToken = req.Authenticate(Convert.ToString(GetValue(authUser)), Convert.ToString(GetValue(authPassword)), Convert.ToString(GetValue(authMethod)));
                        WriteLog("Authenticate Token obtained.");

                        // Web1 takes the parameter values by position, with no names, through
                        // GetQueryParameter.
                        OutputParameter.ParameterValue = req.Query(userToken, Convert.ToString(GetValue(request)), Convert.ToString(GetValue(rowID)),
                            Convert.ToString(GetValue(maxRows)), GetQueryParameter(parameters));
                    }
                    else if (nodeVersionStr == OperationVersion.Web2.ToString())
                    {
                        NodeRequestor req = new NodeRequestor(nodeURIStr);
                        req.RequireMtom = directAttachment;
                        
                        // Web2 authentication also carries the domain, which the Web1 call does
                        // not take.
                        Authenticate authentication = new Authenticate();
                        authentication.userId = Convert.ToString(GetValue(authUser));
                        authentication.credential = Convert.ToString(GetValue(authPassword));
                        authentication.authenticationMethod = Convert.ToString(GetValue(authMethod));
                        authentication.domain = Convert.ToString(GetValue(authDomain));

                        string userToken = req.Authenticate(authentication).securityToken;
                        WriteLog("Authenticate Token obtained.");

                        Query query = new Query();
                        query.securityToken = userToken;
                        query.dataflow = Convert.ToString(GetValue(dataflow));
                        query.request = Convert.ToString(GetValue(request));
                        query.rowId = Convert.ToString(GetValue(rowID));
                        query.maxRows = Convert.ToString(GetValue(maxRows));
                        // Web2 sends name and value pairs, and nested parameter values are
                        // unwrapped.
                        query.parameters = GetQueryParameterType(parameters);

                        OutputParameter.ParameterValue = req.Query(query);
                    }
                }
                else if (webMethodStr == OperationWebMethod.Submit.ToString())
                {

                    object sourceObj = GetValue(source);
                    
                    string sourceName = GetName(source);
                    string filenameStr = Convert.ToString(GetValue(filename));

                    // A document array is sent unchanged. A byte array becomes one document named
                    // after the source parameter, or after the parameter it wraps. Any other value
                    // is converted to a string and encoded as UTF-8, and is named by "filename"
                    // when given, else by the source name. For example, "data.txt" gives type
                    // "FLAT".
                    NodeDocument[] documents = null;
                    if (sourceObj is NodeDocument[])
                        documents = (NodeDocument[])sourceObj;
                    else if (sourceObj is byte[])
                    {
                        documents = new NodeDocument[1];
                        documents[0] = new NodeDocument();
                        documents[0].name = sourceName;
                        documents[0].type = GetFileType(sourceName);
                        documents[0].content = (byte[])sourceObj;
                    }
                    else
                    {
                        documents = new NodeDocument[1];
                        documents[0] = new NodeDocument();
                        if (filenameStr == "")
                        {
                            documents[0].name = sourceName;
                            documents[0].type = GetFileType(sourceName);
                        }
                        else
                        {
                            documents[0].name = filenameStr;
                            documents[0].type = GetFileType(filenameStr);
                        }
                        documents[0].content = (new UTF8Encoding()).GetBytes(Convert.ToString(sourceObj));
                    }
                    
                    if (nodeVersionStr == OperationVersion.Web1.ToString())
                    {
                        Node.Core.API.NodeRequestor req = new Node.Core.API.NodeRequestor(nodeURIStr);
                        string userToken = "";
                        // TOKEN reuses the token carried on the operation log instead of
                        // authenticating. User and password must still be present because of the
                        // earlier check.
                        if (authMethodStr.ToUpper() == "TOKEN")
                        {
                            userToken = opLog.SecureToken;
                        }
                        else
                        {
                            userToken = req.Authenticate(Convert.ToString(GetValue(authUser)), Convert.ToString(GetValue(authPassword)), Convert.ToString(GetValue(authMethod)));
                        }
                        WriteLog("Authenticate Token obtained.");
                        // The local transaction ID is sent only when sendTransID is set; otherwise
                        // Web1 passes null and Web2 passes an empty string.
                        if (!sendBackTransID)
                            OutputParameter.ParameterValue = req.Submit(userToken, null, Convert.ToString(GetValue(dataflow)), documents);
                        else
                            OutputParameter.ParameterValue = req.Submit(userToken, opLog.TransactionID, Convert.ToString(GetValue(dataflow)), documents);
                    }
                    else if (nodeVersionStr == OperationVersion.Web2.ToString())
                    {
                        NodeRequestor req = new NodeRequestor(nodeURIStr);
                        req.RequireMtom = directAttachment;

                        string userToken = "";
                        if (authMethodStr.ToUpper() == "TOKEN")
                        {
                            userToken = opLog.SecureToken;
                        }
                        else
                        {
                            Authenticate authentication = new Authenticate();
                            authentication.userId = Convert.ToString(GetValue(authUser));
                            authentication.credential = Convert.ToString(GetValue(authPassword));
                            authentication.authenticationMethod = Convert.ToString(GetValue(authMethod));
                            authentication.domain = Convert.ToString(GetValue(authDomain));
                            
                            userToken = req.Authenticate(authentication).securityToken;
                        }
                        WriteLog("Authenticate Token obtained.");

                        Submit submit = new Submit();
                        submit.securityToken = userToken;
                        submit.dataflow = Convert.ToString(GetValue(dataflow));
                        submit.flowOperation = Convert.ToString(GetValue(flowOperation));
                        submit.transactionId = (sendBackTransID ? opLog.TransactionID : "");
                        // The documents are converted into the Web2 request types by
                        // NodeRequestor.Convert.
                        submit.documents = NodeRequestor.Convert(documents);

                        // The Web2 submit always carries one SMTP notification entry with an empty
                        // value.
                        submit.notificationURI = new NotificationURIType[1];
                        submit.notificationURI[0] = new NotificationURIType();
                        submit.notificationURI[0].notificationType = NotificationTypeCode.SMTP;
                        submit.notificationURI[0].Value = "";

                        // Only the transaction ID returned by the node is kept as the output.
                        OutputParameter.ParameterValue = req.Submit(submit).transactionId;


                    }

                    // After the submit, the transaction is recorded with status "Submitted", the
                    // current time, the URI and the local transaction ID. The ID returned by the
                    // node is read back from the output value for either version.
                    IOperationManager dbo = (new Node.Core.Data.DBManager()).GetOperationManagerDB();
                    OperationManagerTrans opTrans = dbo.CreateOperationManagerTrans();
                    opTrans.OperationName = opLog.OperationName;
                    opTrans.NodeVersion = nodeVersionStr;
                    opTrans.Status = "Submitted";
                    opTrans.SubmittedDate = DateTime.Now;
                    opTrans.SubmittedURL = nodeURIStr;
                    opTrans.TransID = opLog.TransactionID;
                    opTrans.DataFlow = Convert.ToString(GetValue(dataflow));
                    if (nodeVersionStr == OperationVersion.Web1.ToString())
                    {
                        opTrans.TransIDSupplied = Convert.ToString(OutputParameter.ParameterValue);
                    }
                    else if (nodeVersionStr == OperationVersion.Web2.ToString())
                    {
                        opTrans.TransIDSupplied = Convert.ToString(OutputParameter.ParameterValue);
                    }

                    dbo.UpdateOperationManagerTrans(opTrans);
                }
                else if (webMethodStr == OperationWebMethod.Solicit.ToString())
                {
                    // Uses the same pass-through filter as the query branch, but also leaves out
                    // "filename".
                    List<IActionParameter> parameters = new List<IActionParameter>();
                    foreach (IActionParameter par in input)
                    {
                        if (par != source && par != nodeURI && par != nodeVersion &&
                            par != webMethod && par != authUser && par != authPassword &&
                            par != authMethod && par != authDomain &&
                            par != dataflow && par != request && par != rowID &&
                            par != maxRows && par != flowOperation && par != filename)
                            parameters.Add(par);
                    }

                    if (nodeVersionStr == OperationVersion.Web1.ToString())
                    {
                        Node.Core.API.NodeRequestor req = new Node.Core.API.NodeRequestor(nodeURIStr);

                        string userToken = req.Authenticate(Convert.ToString(GetValue(authUser)), Convert.ToString(GetValue(authPassword)), Convert.ToString(GetValue(authMethod)));
                        WriteLog("Authenticate Token obtained.");

                        // The Web1 solicit passes an empty string as the second argument and sends
                        // values only.
                        OutputParameter.ParameterValue = req.Solicit(userToken, "", Convert.ToString(GetValue(request)), GetQueryParameter(parameters));
                        
                    }
                    else if (nodeVersionStr == OperationVersion.Web2.ToString())
                    {
                        NodeRequestor req = new NodeRequestor(nodeURIStr);
                        req.RequireMtom = directAttachment;

                        Authenticate authentication = new Authenticate();
                        authentication.userId = Convert.ToString(GetValue(authUser));
                        authentication.credential = Convert.ToString(GetValue(authPassword));
                        authentication.authenticationMethod = Convert.ToString(GetValue(authMethod));
                        authentication.domain = Convert.ToString(GetValue(authDomain));

                        string userToken = req.Authenticate(authentication).securityToken;
                        WriteLog("Authenticate Token obtained.");

                        Solicit solicit = new Solicit();
                        solicit.securityToken = userToken;
                        solicit.dataflow = Convert.ToString(GetValue(dataflow));
                        solicit.request = Convert.ToString(GetValue(request));
                        solicit.parameters = GetQueryParameterType(parameters);

                        // The Web2 solicit returns the node's transaction ID as the output, not
                        // result data.
                        OutputParameter.ParameterValue = req.Solicit(solicit).transactionId;
                    }
                }
                // All three branches end here. A method or version that matches none of the
                // branches makes no remote call, but still logs completion and returns the output
                // parameter.
                WriteLog("The calling Node Webservices process is done.");
                return OutputParameter;
            }
            catch (Exception ex)
            {
                WriteFault("There is a problem in calling Node Webservices.", ex);
                throw ex;
            }
        }

        #endregion

        /// <summary>
        /// Converts each parameter's raw value to a string in list order. Unlike
        /// GetQueryParameterType, nested parameter values are not unwrapped and names are not sent.
        /// </summary>
        private string[] GetQueryParameter(List<IActionParameter> arr)
        {
            string[] newArr = new string[arr.Count];
            int i = 0;
            foreach (IActionParameter par in arr)
            {
                newArr[i++] = Convert.ToString(par.ParameterValue);
            }
            return newArr;
        }

        /// <summary>
        /// Builds one name and value entry per parameter. The index moves forward after the value
        /// is stored in either branch, so entries stay lined up with the list.
        /// </summary>
        private ParameterType[] GetQueryParameterType(List<IActionParameter> arr)
        {
            ParameterType[] newArr = new ParameterType[arr.Count];
            int i = 0;
            foreach (IActionParameter par in arr)
            {
                newArr[i] = new ParameterType();
                newArr[i].parameterName = par.ParameterName;
                if (par.ParameterValue is IActionParameter)
                {
                    newArr[i++].Value = Convert.ToString(GetValue((IActionParameter)par.ParameterValue));
                }
                else
                {
                    newArr[i++].Value = Convert.ToString(par.ParameterValue);
                }
            }
            return newArr;
        }

        /// <summary>
        /// Returns true at the first match. The name must match exactly, so "sendTransId" does not
        /// count, while the value "True" or "TRUE" does.
        /// </summary>
        private bool sendTransIDforSubmitOperation(List<IActionParameter> input)
        {
            bool sendBackTransID = false;
            foreach (IActionParameter par in input)
            {
                if (par.ParameterName == "sendTransID" && Convert.ToString(par.ParameterValue).ToUpper() == "TRUE")
                {
                    sendBackTransID = true;
                    break;
                }
            }
            return sendBackTransID;
        }
    }
}
