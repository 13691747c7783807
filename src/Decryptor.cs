/*
 * Decrypts the "source" parameter with the Cryptography helper, using the "secureKey" value as the
 * key, or the helper's overload without a key when that value is empty. A NodeDocument array is
 * decrypted in place: each document's content is read as UTF-8 text and replaced with the
 * decrypted bytes, and the same array is returned. Any other source is converted to a string and
 * decrypted to a string.
 */
using System;
using System.Collections.Generic;
using System.Text;

using DataFlow.Component.Interface;
using Node.Lib.Security;
using Node.Core.Document;

namespace DataFlow.PlugIn.Common
{
    public class Decryptor : BaseComponent, IActionComponent
    {
        public Decryptor()
        {
        }

        #region IActionComponent Members

        public IActionParameter Execute(List<IActionParameter> input, IActionOperationLog opLog)
        {
            ActionOperationLog = opLog;
            InputParameter = input;

            try
            {
                IActionParameter source = GetActionParameter(input, "source");
                IActionParameter secureKey = GetActionParameter(input, "secureKey");
                
                // Both parameters must be present, but the key parameter may hold an empty value.
                if (source == null || secureKey == null)
                    throw new Exception("Can't find the proper setting for Encryptor!");

                // This checks the raw value before GetValue unwraps it, so a source that wraps
                // another parameter passes even when the inner value is empty.
                if (source.ParameterValue == null || source.ParameterValue.ToString().Trim() == string.Empty)
                    throw new Exception("The source for encryptor is empty!");

                object sourceObj = GetValue(source);

                string key = Convert.ToString(GetValue(secureKey));
                Cryptography cryptography = new Cryptography();

                // The documents are changed in place, so the input array and the output value are
                // the same objects.
                if (sourceObj is NodeDocument[])
                {
                    foreach (NodeDocument doc in (NodeDocument[])sourceObj)
                    {
                        if (key == string.Empty)
                            doc.content = cryptography.DecryptingToByteArray((new UTF8Encoding()).GetString(doc.content));
                        else
                            doc.content = cryptography.DecryptingToByteArray((new UTF8Encoding()).GetString(doc.content), key);
                            
                    }

                    OutputParameter.ParameterValue = sourceObj;
                }
                else
                {
                    if (key == string.Empty)
                        OutputParameter.ParameterValue = cryptography.Decrypting(Convert.ToString(sourceObj));
                    else
                        OutputParameter.ParameterValue = cryptography.Decrypting(Convert.ToString(sourceObj), key);  
                }

                WriteLog("The decryptor process is done.");

                return OutputParameter;
            }
            catch (Exception ex)
            {
                WriteFault("There is a problem in decryptor process.", ex);
                // The failure is logged first and then rethrown, so the caller still sees it.
                throw ex;
            }
        }

        #endregion

    }
}
