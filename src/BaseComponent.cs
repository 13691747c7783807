/*
 * Shared base for the action components below. Each Execute first sets ActionOperationLog and
 * InputParameter, then looks up named parameters case-insensitively, unwraps their values and
 * reports success or failure through WriteLog or WriteFault. Setting InputParameter takes the
 * optional "logMessage" and "faultMessage" entries out of the list, so later lookups and
 * pass-through loops never see them, while their values replace the default log text. One
 * OutputParameter is created per instance and reused, and each component writes its result into
 * its value. Helpers also turn data source strings into a DBAdapter and find files on disk or in
 * configuration storage.
 */
using System;
using System.Collections.Generic;
using System.IO;

using DataFlow.Component.Interface;
using Node.Core.API;
using Node.Lib.Data;
using Node.Core.Data.Interfaces;
using Node.Lib.Security;

namespace DataFlow.PlugIn.Common
{
    public abstract class BaseComponent
    {
        private string aliasName;
        private Logging logger;
        private List<IActionParameter> input;
        private IActionOperationLog opLog;
        private IActionParameter outputPar;
        /// <summary>
        /// These two are optional message overrides that the InputParameter setter takes from the
        /// input list; they stay null when the list has no such entries.
        /// </summary>
        private IActionParameter logMessage;
        private IActionParameter faultMessage;

        public BaseComponent()
        {
            logger = new Logging();

            // The default output is typed as object so that any result can go into its value, such
            // as a string, a byte array or a document array. Callers can replace the whole
            // parameter through OutputParameter.
            outputPar = new ActionParameter();
            outputPar.ParameterName = "output";
            outputPar.ParameterType = "System.Object";
            outputPar.Direction = ActionParameterDirection.Output;
        }

        public string AliasName
        {
            get
            {
                return aliasName;
            }
            set
            {
                aliasName = value;
            }
        }
        
        public IActionOperationLog ActionOperationLog
        {
            get
            {
                return opLog;
            }

            set
            {
                opLog = value;
            }
        }

        public List<IActionParameter> InputParameter
        {
            set
            {
                input = value;
                // The stored list is the caller's own list, so these Remove calls change the
                // caller's list too. A null list would throw here, because the lookup enumerates
                // it.
                logMessage = GetActionParameter(input, "logMessage");
                faultMessage = GetActionParameter(input, "faultMessage");
                if (logMessage != null)
                    input.Remove(logMessage);
                if (faultMessage != null)
                    input.Remove(faultMessage);
            }
            get
            {
                return input;
            }
        }

        public IActionParameter OutputParameter
        {
            set
            {
                outputPar = value;
            }
            get
            {
                return outputPar;
            }
        }

        /// <summary>
        /// Both sides are lowercased and trimmed before comparing, so "secureKey" also matches an
        /// entry named "SecureKey ". When names repeat, the first match in list order wins, and
        /// null is returned when nothing matches. A parameter whose name is null would throw here.
        /// </summary>
        protected internal IActionParameter GetActionParameter(List<IActionParameter> input, string name)
        {
            name = name.ToLower().Trim();
            foreach (IActionParameter par in input)
            {
                if (par.ParameterName.ToLower().Trim() == name)
                    return par;
            }
            return null;
        }

        /// <summary>
        /// One level of nesting is unwrapped: if the value is itself a parameter, that parameter's
        /// value is used instead. Strings come back trimmed and a DataSet comes back as the XML
        /// text from GetXml. Anything else, including byte arrays and document arrays, is returned
        /// unchanged, and a null parameter gives null.
        /// </summary>
        protected internal object GetValue(IActionParameter par)
        {
            if (par == null)
                return null;

            object value = par.ParameterValue;
            if (par.ParameterValue is IActionParameter)
            {
                IActionParameter tmpPar = (IActionParameter)par.ParameterValue;
                value = tmpPar.ParameterValue;
            }
            if (value is string)
            {
                return value.ToString().Trim();
            }
            else if (value is System.Data.DataSet)
            {
                return ((System.Data.DataSet)value).GetXml();
            }
            return value;
            
        }

        /// <summary>
        /// Does the same unwrapping as GetValue but for the name, so a parameter that points to
        /// another one yields the inner name. That name is used below as an attachment or document
        /// file name. A null parameter gives an empty string.
        /// </summary>
        protected internal string GetName(IActionParameter par)
        {
            if (par == null)
                return "";

            if (par.ParameterValue is IActionParameter)
            {
                IActionParameter tmpPar = (IActionParameter)par.ParameterValue;
                return tmpPar.ParameterName;
            }
            return par.ParameterName;
        }
        
        /// <summary>
        /// Expects "type:connection". For example, "mssql:Server=x" maps to the SqlClient provider
        /// with the text after the colon as the connection string. Split drops empty entries and
        /// exactly two pieces are required, so a connection string that itself contains a colon is
        /// rejected. Unknown prefixes fall back to OleDb.
        /// </summary>
        protected internal DBAdapter GetDBAdapter(string dbStr)
        {
            if (dbStr == null || dbStr.Trim() == string.Empty)
                throw new Exception("The data source is empty!");

            string[] arrDB = dbStr.Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            if (arrDB.Length != 2)
                throw new Exception("The data source format '" + dbStr + "' is invalid!");

            string databaseType = "";
            if (arrDB[0].Trim().ToLower() == "mssql")
                databaseType = "System.Data.SqlClient";
            else if (arrDB[0].Trim().ToLower() == "oracle")
                databaseType = "System.Data.OracleClient";
            else
                databaseType = "System.Data.OleDb";
  
            return new Node.Lib.Data.DBAdapter(databaseType, arrDB[1]);
        }

        /// <summary>
        /// First tries the name as given, either absolute or relative to the current directory,
        /// then relative to the application base directory. Throws if neither path exists.
        /// </summary>
        protected internal string GetFileFullPath(string filename)
        {
            FileInfo fi = new FileInfo(filename);
            if (!fi.Exists)
                fi = new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filename));
            if (!fi.Exists)
                throw new Exception("can't find the file '" + filename + "'!");

            return fi.FullName;
        }


        /// <summary>
        /// Uses the same two-step file lookup as GetFileFullPath. Instead of throwing when no file
        /// is found, it asks the configuration database for an entry with this name and the given
        /// type.
        /// </summary>
        protected internal string GetFileContent(string filename, string filetype)
        {
            FileInfo fi = new FileInfo(filename);
            if (!fi.Exists)
                fi = new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filename));
            if (fi.Exists)
            {
                return File.ReadAllText(fi.FullName);
            }
            else
            {
                Node.Core.Data.DBManager manager = new Node.Core.Data.DBManager();
                return manager.GetConfigurationsDB().GetConfig(filename, filetype);
            }
        }

        protected internal string GetFileType(string filename)
        {
            // Takes the text after the last dot, upper-cased, and maps TXT to FLAT, so
            // "report.xml" gives "XML" and "a.txt" gives "FLAT". With no dot, LastIndexOf returns
            // -1, the substring is the whole name, and the length check returns an empty string.
            string fileType = filename.Substring(filename.LastIndexOf(".") + 1);
            if (fileType.Length == filename.Length)
                return "";
            fileType = fileType.ToUpper();
            if (fileType == "TXT")
                return "FLAT";
            return fileType;
        }

        protected internal void WriteLog(string message)
        {
            // Does nothing when there is no operation log. A non-empty logMessage value replaces
            // the given message, and the alias goes in front, for example "Step1: The decryptor
            // process is done.", recorded with status "Done". OperationLogID must parse as an int
            // or this throws.
            if(opLog != null)
                logger.UpdateOperationLog(int.Parse(opLog.OperationLogID), "Done", aliasName + ": " + ((logMessage != null && Convert.ToString(GetValue(logMessage)) != string.Empty) ? Convert.ToString(GetValue(logMessage)) : message), opLog.UserName, false);
        }

        protected internal void WriteFault(string message, string error)
        {
            // Works like WriteLog but records status "Failed". It uses the faultMessage override,
            // which is tested after trimming, and adds the error text after " - ".
            if (opLog != null)
                logger.UpdateOperationLog(int.Parse(opLog.OperationLogID), "Failed", aliasName + ": " + ((faultMessage != null && Convert.ToString(GetValue(faultMessage)).Trim() != string.Empty) ? Convert.ToString(GetValue(faultMessage)) : message) + " - " + error, opLog.UserName, false);
        }

        protected internal void WriteFault(string message, Exception ex)
        {
            // The full exception text from ToString is logged, not just the message.
            WriteFault(message, ex.ToString());
        }

    }
}
