// Stand-in for the node's record of submissions to other nodes (Node.Core.Data.SQLServer.OperationManager
// and Node.Core.Biz.Objects.OperationManagerTrans): one table kept as an XML file under NodeDataFolder.
using System;
using System.Data;
using System.IO;
using Node.Core.Biz.Objects;
using Node.Core.Data.Interfaces;

namespace Node.Core.Biz.Objects
{
    public class OperationManagerTrans
    {
        public int ID { get; set; }
        public string OperationName { get; set; }
        public string NodeVersion { get; set; }
        public string Status { get; set; }
        public DateTime SubmittedDate { get; set; }
        public string SubmittedURL { get; set; }
        public string TransID { get; set; }
        public string DataFlow { get; set; }
        public string TransIDSupplied { get; set; }
        public byte[] FileContent { get; set; }
    }
}

namespace Node.Core.Data.SQLServer
{
    public class OperationManager : IOperationManager
    {
        public const string FileName = "OperationManagerTrans.xml";

        public OperationManagerTrans CreateOperationManagerTrans()
        {
            return new OperationManagerTrans();
        }

        /// <summary>
        /// Inserts a record with no ID yet, giving it the next one, and updates the others.
        /// </summary>
        public void UpdateOperationManagerTrans(OperationManagerTrans trans)
        {
            DataTable table = Load();
            DataRow row = trans.ID == 0 ? null : table.Rows.Find(trans.ID);
            if (row == null)
            {
                if (trans.ID == 0)
                    trans.ID = table.Rows.Count == 0 ? 1 : Convert.ToInt32(table.Compute("MAX(SUBMIT_ID)", "")) + 1;
                row = table.Rows.Add(trans.ID);
            }
            row["OPERATION_NAME"] = trans.OperationName;
            row["VERSION_NO"] = trans.NodeVersion;
            row["STATUS"] = trans.Status;
            row["SUBMITTED_DATE"] = trans.SubmittedDate;
            row["SUBMITTED_URL"] = trans.SubmittedURL;
            row["TRANS_ID"] = trans.TransID;
            row["DATA_FLOW"] = trans.DataFlow;
            row["SUPPLIED_TRANS_ID"] = trans.TransIDSupplied;
            row["FILE_CONTENT"] = (object)trans.FileContent ?? DBNull.Value;
            table.WriteXml(FilePath(), XmlWriteMode.WriteSchema);
        }

        public OperationManagerTrans GetOperationManagerTrans(int id)
        {
            DataRow row = Load().Rows.Find(id);
            if (row == null)
                throw new Exception("can't find the submission record " + id + "!");
            OperationManagerTrans trans = new OperationManagerTrans();
            trans.ID = id;
            trans.OperationName = row["OPERATION_NAME"] as string;
            trans.NodeVersion = row["VERSION_NO"] as string;
            trans.Status = row["STATUS"] as string;
            trans.SubmittedDate = (DateTime)row["SUBMITTED_DATE"];
            trans.SubmittedURL = row["SUBMITTED_URL"] as string;
            trans.TransID = row["TRANS_ID"] as string;
            trans.DataFlow = row["DATA_FLOW"] as string;
            trans.TransIDSupplied = row["SUPPLIED_TRANS_ID"] as string;
            trans.FileContent = row["FILE_CONTENT"] as byte[];
            return trans;
        }

        /// <summary>
        /// The records of the operation that are still "Submitted".
        /// </summary>
        public DataTable GetOperationManagerTransByOpName(string opName)
        {
            DataTable table = Load();
            DataTable result = table.Clone();
            foreach (DataRow row in table.Rows)
            {
                if (row["STATUS"] as string == "Submitted" && row["OPERATION_NAME"] as string == opName)
                    result.ImportRow(row);
            }
            return result;
        }

        private static string FilePath()
        {
            return Path.Combine(Phrase.DataFolder(), FileName);
        }

        private static DataTable Load()
        {
            DataTable table = new DataTable("OperationManagerTrans");
            if (File.Exists(FilePath()))
            {
                table.ReadXml(FilePath());
                return table;
            }
            table.Columns.Add("SUBMIT_ID", typeof(int));
            foreach (string column in new string[] { "OPERATION_NAME", "VERSION_NO", "STATUS", "SUBMITTED_URL", "TRANS_ID", "DATA_FLOW", "SUPPLIED_TRANS_ID" })
                table.Columns.Add(column, typeof(string));
            table.Columns.Add("SUBMITTED_DATE", typeof(DateTime));
            table.Columns.Add("FILE_CONTENT", typeof(byte[]));
            table.PrimaryKey = new DataColumn[] { table.Columns["SUBMIT_ID"] };
            return table;
        }
    }
}
