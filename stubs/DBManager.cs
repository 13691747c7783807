// Stand-in for the node's data access (Node.Core.Data.DBManager and the interfaces it hands out). The node's
// store is kept in plain files under NodeDataFolder.
using System;
using System.IO;
using Node.Core.Biz.Objects;
using Node.Core.Data.Interfaces;
using Node.Core.Document;

namespace Node.Core.Data.Interfaces
{
    public interface IDocuments
    {
        void UploadDocuments(NodeDocument doc, string transactionId, string operationName, string status, DateTime date, string user);
        void UploadDocuments(string name, string type, byte[] content, string transactionId, string operationName, string status, DateTime date, string user);
    }

    public interface IConfigurations
    {
        string GetConfig(string filename, string filetype);
    }

    public interface IOperationManager
    {
        OperationManagerTrans CreateOperationManagerTrans();
        void UpdateOperationManagerTrans(OperationManagerTrans trans);
    }
}

namespace Node.Core.Data
{
    public class DBManager
    {
        public IDocuments GetDocumentsDB()
        {
            return new SQLServer.Documents();
        }

        public IConfigurations GetConfigurationsDB()
        {
            return new SQLServer.Configurations();
        }

        public IOperationManager GetOperationManagerDB()
        {
            return new SQLServer.OperationManager();
        }
    }
}

namespace Node.Core.Data.SQLServer
{
    /// <summary>
    /// The document store: a folder per transaction, each document's content in a file under its
    /// name and its type, status, operation, user and date beside it in "name.info".
    /// </summary>
    public class Documents : IDocuments
    {
        public void UploadDocuments(NodeDocument doc, string transactionId, string operationName, string status, DateTime date, string user)
        {
            UploadDocuments(doc.name, doc.type, doc.content, transactionId, operationName, status, date, user);
        }

        public void UploadDocuments(string name, string type, byte[] content, string transactionId, string operationName, string status, DateTime date, string user)
        {
            string file = Path.Combine(Phrase.DataFolder("Documents", transactionId), name);
            File.WriteAllBytes(file, content);
            File.WriteAllLines(file + ".info", new string[] { "Type: " + type, "Status: " + status, "Operation: " + operationName,
                "User: " + user, "Date: " + date.ToString("yyyy-MM-dd HH:mm:ss") });
        }
    }

    /// <summary>
    /// The configuration files the node keeps: a folder per file type.
    /// </summary>
    public class Configurations : IConfigurations
    {
        public string GetConfig(string filename, string filetype)
        {
            string file = Path.Combine(Phrase.DataFolder("Configurations", filetype), filename);
            if (!File.Exists(file))
                throw new Exception("can't find the " + filetype + " configuration '" + filename + "'!");
            return File.ReadAllText(file);
        }
    }
}
