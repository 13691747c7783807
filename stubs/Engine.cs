// Stand-in for the workflow engine's contract (DataFlow.Component.Interface): the engine creates each
// step, sets its alias and calls Execute with its input parameters and the operation log of the run.
using System.Collections.Generic;

namespace DataFlow.Component.Interface
{
    public enum ActionParameterDirection
    {
        Input,
        Output
    }

    public interface IActionParameter
    {
        string ParameterName { get; set; }
        string ParameterType { get; set; }
        object ParameterValue { get; set; }
        ActionParameterDirection Direction { get; set; }
    }

    public interface IActionOperationLog
    {
        string OperationLogID { get; set; }
        string TransactionID { get; set; }
        string OperationName { get; set; }
        string UserName { get; set; }
        string RequestedIP { get; set; }
        string SecureToken { get; set; }
        string WebService { get; set; }
    }

    public interface IActionComponent
    {
        string AliasName { get; set; }
        IActionParameter Execute(List<IActionParameter> input, IActionOperationLog opLog);
    }

    /// <summary>
    /// The web methods an operation is started by, as IActionOperationLog.WebService holds them.
    /// </summary>
    public static class OperationWebMethod
    {
        public const string Query = "QUERY";
        public const string Submit = "SUBMIT";
        public const string Solicit = "SOLICIT";
        public const string SUBMIT_MESSAGE_EXTERNAL = "SUBMIT_MESSAGE_EXTERNAL";
        public const string SUBMIT_MESSAGE_INTERNAL = "SUBMIT_MESSAGE_INTERNAL";
    }

    /// <summary>
    /// The protocol versions of a remote node. Version1 and Version2 are the names the stored
    /// submission records are read back under.
    /// </summary>
    public static class OperationVersion
    {
        public const string Web1 = "WEB1";
        public const string Web2 = "WEB2";
        public const string Version1 = Web1;
        public const string Version2 = Web2;
    }
}
