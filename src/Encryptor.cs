/*
 * Encrypts the "source" value with the Cryptography class. It uses the "secureKey" text as the key
 * when that text is non-empty and the keyless overloads when it is empty. A NodeDocument array is
 * encrypted document by document and returned as the same array. A DataSet is encrypted as its
 * XML, and byte arrays and other values are encrypted directly, so the output holds whatever
 * Encrypting returns.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;

using DataFlow.Component.Interface;
using Node.Lib.Security; 
using Node.Core.Document;
using Node.Core.Data; 


namespace DataFlow.PlugIn.Common 
{
    public class Encryptor : BaseComponent, IActionComponent
    {
        public Encryptor() : base() { }

        public IActionParameter Execute(List<IActionParameter> input, IActionOperationLog opLog)
        {
            this.ActionOperationLog = opLog;
            this.InputParameter = input;

            try
            {
                IActionParameter source = this.GetActionParameter(input, "source");
                IActionParameter secureKey = this.GetActionParameter(input, "secureKey");

                // secureKey must exist as a parameter, but its value may be empty, which selects
                // the keyless overloads below.
                if (source == null
                    || secureKey == null
                    )
                {
                    throw new Exception("Can't find the proper setting for Encryptor!");
                }

                if (source.ParameterValue == null || string.Concat(source.ParameterValue).Trim() == string.Empty)
                {
                    throw new Exception("The source for encryptor is empty!");
                }

                object sourceValue = this.GetValue(source);
                // string.Concat gives "" for a null value, so a null key also takes the keyless
                // path.
                string secureValue = string.Concat(this.GetValue(secureKey));

                Cryptography cpt = new Cryptography();

                if (sourceValue is NodeDocument[])
                {
                    // Each document's content is replaced in place by the UTF-8 bytes of the
                    // encrypted text. The caller's array and documents are therefore changed, not
                    // copied, and the same array is returned.
                    foreach (NodeDocument nd in (NodeDocument[])sourceValue)
                    {
                        if (secureValue == string.Empty)
                            nd.content = new UTF8Encoding().GetBytes(cpt.Encrypting(nd.content));
                        else
                            nd.content = new UTF8Encoding().GetBytes(cpt.Encrypting(nd.content, secureValue));
                    }
                    
                    this.OutputParameter.ParameterValue = sourceValue;
                }
                else
                {
                    if (sourceValue is DataSet)
                    {
                        // The ?? "" passes an empty string to Encrypting if GetXml gives null. A
                        // DataSet with no rows still yields XML and is still encrypted.
                        if (secureValue == string.Empty)
                            this.OutputParameter.ParameterValue = cpt.Encrypting(((DataSet)sourceValue).GetXml() ?? "");
                        else
                            this.OutputParameter.ParameterValue = cpt.Encrypting(((DataSet)sourceValue).GetXml() ?? "", secureValue);
                    }
                    else if (sourceValue is byte[])
                    {
                        if (secureValue == string.Empty)
                            this.OutputParameter.ParameterValue = cpt.Encrypting((byte[])sourceValue);
                        else
                            this.OutputParameter.ParameterValue = cpt.Encrypting((byte[])sourceValue, secureValue);
                    }
                    else
                    {
                        // Values of any other type, such as numbers or strings, are encrypted as
                        // their text.
                        if (secureValue == string.Empty)
                            this.OutputParameter.ParameterValue = cpt.Encrypting(string.Concat(sourceValue));
                        else
                            this.OutputParameter.ParameterValue = cpt.Encrypting(string.Concat(sourceValue), secureValue);
                    }
                }

                this.WriteLog("The encryptor process is done.");

                return this.OutputParameter;
            }
            catch (Exception ex)
            {
                this.WriteFault("There is a problem in encryptor process.", ex);
                throw ex;
            }
        }
    }
}
