/*
 * Calls a database stored procedure and returns its result. Execute reads "spName", "dataSource"
 * and an optional "commandtimeout", then turns every remaining input parameter into a procedure
 * Parameter. It runs the call through a DBAdapter from GetDBAdapter and picks the output shape
 * from the returned DataSet. The adapter's connection is kept during the call and closed in the
 * finally block whether the call succeeds or throws.
 */
using System; 
using System.Collections.Generic;

using System.Collections;
using System.Data;
using System.Data.OracleClient;

using DataFlow.Component.Interface;
using Node.Lib.Data;
 

namespace DataFlow.PlugIn.Common
{
    public class StoredProcedure : BaseComponent, IActionComponent
    {
        public StoredProcedure() : base() { }

        public IActionParameter Execute(List<IActionParameter> input, IActionOperationLog opLog)
        {
            this.ActionOperationLog = opLog;
            this.InputParameter = input;
            // Declared outside the try block so that the finally block can still reach and close
            // it.
            DBAdapter dba = null;
            
            try
            {
                IActionParameter sp = this.GetActionParameter(input, "spName");
                IActionParameter dataSource = this.GetActionParameter(input, "dataSource");
                IActionParameter commandtimeout = this.GetActionParameter(input, "commandtimeout");

                if (sp == null
                    || dataSource == null
                    )
                {
                    throw new Exception("Can't find the proper setting for StoredProcedure!");
                }

                // The name is only checked for being empty, so a name made of whitespace passes.
                if (string.Concat(this.GetValue(sp)) == string.Empty)
                {
                    throw new Exception("The stored procedure name is empty!");
                }
                
                // Zero stands for "not given" and leaves the adapter's own timeout in place, and
                // so does an explicit "0". A value of "30" sets 30, while "abc" throws.
                int cdTimeout = 0;
                if (string.Concat(this.GetValue(commandtimeout)) != string.Empty)
                {
                    if(!int.TryParse(string.Concat(this.GetValue(commandtimeout)), out cdTimeout))
                    {
                        throw new Exception("The command time out is not numeric!");
                    }
                }                
              

                ArrayList al = new ArrayList();
                foreach (IActionParameter ap in input)
                {
                    // The three control parameters are skipped by reference. Every other input
                    // becomes a procedure argument named after the parameter and carrying its
                    // trimmed text.
                    if (ap == sp || ap == dataSource || ap == commandtimeout)
                        continue;

                    string pName = ap.ParameterName;
                    string pValue = string.Concat(this.GetValue(ap)).Trim();

                    // A value that starts with "output:", in any case, declares an output
                    // parameter, and the text after the first colon gives a size or a LOB type.
                    // "output:2000" sets Size to 2000, "output:CLOB" or "output:blob" marks a
                    // binary CLOB or BLOB, and any other text leaves both unset.
                    if (pValue.StartsWith("output:", StringComparison.CurrentCultureIgnoreCase))
                    {
                        int outLen = 4000;
                        string typeString = pValue.Substring(pValue.IndexOf(":", StringComparison.CurrentCultureIgnoreCase) + 1);

                        Parameter prm = new Parameter();

                        prm.ParameterName = pName;

                        // TryParse writes 0 into outLen when it fails, so Size is only set when
                        // the text is a number.
                        if (int.TryParse(typeString, out outLen))
                        {
                            prm.Size = outLen;
                        }
                        else
                        {
                            if (typeString.ToUpper() == "CLOB")
                            {
                                prm.isBinary = true;
                                prm.Type = Parameter.DataBaseType.CLOB;
                            }
                            else if (typeString.ToUpper() == "BLOB")
                            {
                                prm.isBinary = true;
                                prm.Type = Parameter.DataBaseType.BLOB;
                            }
                        }

                        prm.Direction = ParameterDirection.Output;

                        al.Add(prm);
                    }
                    else
                        al.Add(new Parameter(pName, pValue));
                }
                dba = this.GetDBAdapter(string.Concat(this.GetValue(dataSource)));
                dba.KeepConnection = true;

                if (cdTimeout != 0)
                    dba.CommandTimeout = cdTimeout;

                // When there are no tables, the value is set to null and ParameterName keeps its
                // previous value. The other two branches name the output after AliasName.
                DataSet ds = dba.CallProcedureDataSet(string.Concat(this.GetValue(sp)), al);

                // Only the first table decides the shape. One row with one column returns that
                // cell named ".xml", with a character OracleLob read as text, a BLOB as its bytes
                // and a NULL one as "". Any other non-empty result returns
                // the full DataSet named ".ds".
                if (ds.Tables.Count == 0)
                    this.OutputParameter.ParameterValue = null;
                else if (ds.Tables[0].Rows.Count == 1 && ds.Tables[0].Columns.Count == 1)
                {
                    this.OutputParameter.ParameterName = this.AliasName + ".xml";

                    if (ds.Tables[0].Columns[0].DataType == typeof(OracleLob))
                    {
                        OracleLob lob = ds.Tables[0].Rows[0][0] as OracleLob;
                        object lobValue = lob == null ? null : lob.Value;
                        this.OutputParameter.ParameterValue = lobValue is byte[] ? lobValue : string.Concat(lobValue);
                    }
                    else
                    {
                        // Any cell that is not a LOB is returned as its raw column value; a
                        // number, for example, stays a number.
                        this.OutputParameter.ParameterValue = ds.Tables[0].Rows[0][0];
                    }
                }
                else
                {
                    this.OutputParameter.ParameterName = this.AliasName + ".ds";
                    this.OutputParameter.ParameterValue = ds;
                }

                this.WriteLog("The calling Node Webservices process is done.");

                return this.OutputParameter;
            }
            catch (Exception ex)
            {
                this.WriteFault("There is a problem in calling stored procedure.", ex);
                throw ex;
            }
            finally
            {  
                if (dba != null)
                {
                    dba.Close();  
                }
            }
        }
    }
}
