/*
 * Polls remote node web services for transactions submitted earlier. When a transaction reaches
 * the caller's completed or error status, it downloads the transaction's documents, zips them and
 * saves the zip and a final status on the tracking record. Execute loads the tracking rows for an
 * operation name through OperationManager. For each row it picks a client from the row's
 * VERSION_NO: Node.Core.API for Version1 or Node.Core2.Requestor for Version2. Both paths
 * authenticate, ask for the status and download only on a matching status, then share one step
 * that writes the result back.
 */
namespace DataFlow.PlugIn.Common
{
    using DataFlow.Component;
    using DataFlow.Component.Interface;
    using Node.Core.Biz.Objects;
    using Node.Core.Data.SQLServer;
    using Node.Core2;
    using Node.Lib.Utility;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using Node.Core.API;
    using Node.Core.Document;

    /// <summary>
    /// Execute is the entry point and returns whatever OutputParameter holds from the base class,
    /// since nothing here assigns it.
    /// </summary>
    public class NodeWSGetStatus : BaseComponent, IActionComponent
    {
        #region Public Interface

        public NodeWSGetStatus()
        {
        }
       
        public IActionParameter Execute(List<IActionParameter> input, IActionOperationLog opLog)
        {
            // These are set before the try block so that the WriteLog and WriteFault calls,
            // including the one in the catch, have a log to write to.
            this.ActionOperationLog = opLog;
            this.InputParameter = input;
            
            try
            {
                IActionParameter sourceParam = this.GetActionParameter(input, "source");
                IActionParameter authUserParam = this.GetActionParameter(input, "authUser");
                IActionParameter authPasswordParam = this.GetActionParameter(input, "authPassword");
                IActionParameter authMethodParam = this.GetActionParameter(input, "authMethod");
                IActionParameter authDomainParam = this.GetActionParameter(input, "authDomain");
                IActionParameter operationNameParam = this.GetActionParameter(input, "operationName");
                IActionParameter completedStatusParam = this.GetActionParameter(input, "completedStatus");
                IActionParameter errorStatusParam = this.GetActionParameter(input, "errorStatus");

                OperationManager om = new OperationManager();

                // string.Concat with one object turns null into an empty string, so a missing
                // operationName queries with "" instead of throwing.
                DataTable dtOperations =
                   om.GetOperationManagerTransByOpName(
                       string.Concat(this.GetValue(operationNameParam)));

                // These two are overwritten on every row and are not read after the loop.
                string submittedUrl = "";
                string vRelease = "";
                string completedStatus = string.Concat(this.GetValue(completedStatusParam));
                string errorStatus = string.Concat(this.GetValue(errorStatusParam));

                foreach (DataRow dr in dtOperations.Rows)
                {
                    submittedUrl = dr["SUBMITTED_URL"].ToString();
                    vRelease = dr["VERSION_NO"].ToString();

                    string status = "";
                    byte[] fileContent = null;
                    string authToken = "";
                    WinZip winZip = new WinZip();

                    // A new table per row keeps one transaction's documents out of another's zip.
                    // Hashtable.Add throws on a duplicate document name, which ends the whole run
                    // through the catch.
                    Hashtable ht = new Hashtable();

                    // Matching against the enum's ToString means VERSION_NO must hold the member
                    // name, such as "Version1". Any other value matches neither branch, so
                    // fileContent stays null and the row is skipped.
                    if (vRelease == OperationVersion.Version1.ToString())
                    {
                        Node.Core.API.NodeRequestor requestor = new Node.Core.API.NodeRequestor(submittedUrl);


                        // The Version1 login takes no domain, so authDomain is used only on the
                        // Version2 path.
                        authToken = requestor.Authenticate(string.Concat(this.GetValue(authUserParam)),
                                                            string.Concat(this.GetValue(authPasswordParam)),
                                                            string.Concat(this.GetValue(authMethodParam)));

                        status = requestor.GetStatus(authToken, dr["SUPPLIED_TRANS_ID"].ToString());

                        // Both sides of the later comparison are upper-cased, so "completed" from
                        // the service matches a configured "Completed".
                        status = status.ToUpper();

                        NodeDocument[] returnedDocument = null;
                        fileContent = null;

                        if (status == completedStatus.ToUpper()
                            || status == errorStatus.ToUpper())
                        {

                            NodeDocument[] documents = null;
                            // Documents are fetched only for a terminal status, and each returned
                            // document becomes one zip entry keyed by its name.
                            returnedDocument = requestor.Download(authToken,
                                dr["SUPPLIED_TRANS_ID"].ToString(), "", documents);

                            foreach (NodeDocument doc in returnedDocument)
                            {
                                ht.Add(doc.name, doc.content);
                            }

                            fileContent = winZip.CreateZip(ht);
                        }
                    }
                    else if (vRelease == OperationVersion.Version2.ToString())
                    {
                        Node.Core2.Requestor.NodeRequestor requestor = new Node.Core2.Requestor.NodeRequestor(submittedUrl);
                        Node.Core2.Requestor.Authenticate authenticate = new Node.Core2.Requestor.Authenticate();

                        authenticate.userId = string.Concat(this.GetValue(authUserParam));
                        authenticate.credential = string.Concat(this.GetValue(authPasswordParam));
                        authenticate.authenticationMethod = string.Concat(this.GetValue(authMethodParam));
                        authenticate.domain = string.Concat(this.GetValue(authDomainParam));

                        // The returned securityToken is passed to each later call for this row.
                        authToken = requestor.Authenticate(authenticate).securityToken;

                        Node.Core2.Requestor.GetStatus getstatus = new Node.Core2.Requestor.GetStatus();
                        getstatus.securityToken = authToken;
                        getstatus.transactionId = dr["SUPPLIED_TRANS_ID"].ToString();

                        Node.Core2.Requestor.StatusResponseType statusResponseType = requestor.GetStatus(getstatus);

                        // The response status is turned into text and upper-cased, so the
                        // configured status values must match that text regardless of case.
                        status = statusResponseType.status.ToString().ToUpper();

                        fileContent = null;

                        if (status == completedStatus.ToUpper()
                            || status == errorStatus.ToUpper())
                        {
                            Node.Core2.Requestor.Download downloadRequest = new Node.Core2.Requestor.Download();
                            downloadRequest.transactionId = dr["SUPPLIED_TRANS_ID"].ToString();
                            downloadRequest.securityToken = authToken;
                            // Version2 sends an empty documents array rather than null and also
                            // passes the row's DATA_FLOW.
                            downloadRequest.documents = new Node.Core2.Requestor.NodeDocumentType[0];
                            downloadRequest.dataflow = dr["DATA_FLOW"].ToString();
                            Node.Core2.Requestor.NodeDocumentType[] returnedDocument = requestor.Download(downloadRequest);

                            foreach (Node.Core2.Requestor.NodeDocumentType doc in returnedDocument)
                            {
                                ht.Add(doc.documentName, doc.documentContent.Value);
                            }

                            fileContent = winZip.CreateZip(ht);
                        }
                    }

                    // fileContent is set only when the status matched and a zip was built. Rows
                    // still in progress are left unchanged and are polled again on a later run.
                    if (fileContent != null)
                    {
                        // The record is reloaded by SUBMIT_ID, and the cast requires that column
                        // to hold an Int32. If completedStatus and errorStatus are equal, the
                        // first branch wins and the record is marked "Completed".
                        OperationManagerTrans trans = om.GetOperationManagerTrans((int)dr["SUBMIT_ID"]);
                        if (status == completedStatus.ToUpper())
                        {
                            trans.Status = "Completed";
                        }
                        else if (status == errorStatus.ToUpper())
                        {
                            trans.Status = "Failed";
                        }
                        trans.FileContent = fileContent;
                        om.UpdateOperationManagerTrans(trans);
                    }
                }
                           

                this.WriteLog("The calling Node Webservices process(Getstatus/Download) is done.");

            }
            catch (Exception ex)
            {
                this.WriteFault("There is a problem in calling Node Webservices(Getstatus/Download).", ex);
                // The exception is passed on to the caller after logging. Rows updated before the
                // failure keep their changes.
                throw ex;
            }

            return this.OutputParameter;
        }

        #endregion

        /// <summary>
        /// Copies each parameter's value into a string array in list order, with a null value
        /// becoming "".
        /// </summary>
        private string[] GetQueryParameter(List<IActionParameter> arr)
        {
            string[] result = new string[arr.Count];
            int i = 0;
            foreach (IActionParameter par in arr)
                result[i++] = string.Concat(par.ParameterValue);

            return result;

        }

        /// <summary>
        /// Builds one ParameterType per input parameter, pairing its name with its value as text.
        /// The index advances only on the last assignment, after all fields of that element are
        /// set.
        /// </summary>
        private Node.Core2.Requestor.ParameterType[] GetQueryParameterType(List<IActionParameter> arr)
        {
            Node.Core2.Requestor.ParameterType[] result = new Node.Core2.Requestor.ParameterType[arr.Count];
            int i = 0;
            foreach (IActionParameter par in arr)
            {
                result[i] = new Node.Core2.Requestor.ParameterType();
                result[i].parameterName = par.ParameterName;
                result[i++].Value = string.Concat(par.ParameterValue);
            }

            return result;

        }
    }
}
