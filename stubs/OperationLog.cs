// Stand-in for the engine's operation log of a run (Node.Core.API), as it hands it to each step.
using DataFlow.Component.Interface;

namespace Node.Core.API
{
    public class OperationLog : IActionOperationLog
    {
        public string OperationLogID { get; set; }
        public string TransactionID { get; set; }
        public string OperationName { get; set; }
        public string UserName { get; set; }
        public string RequestedIP { get; set; }
        public string SecureToken { get; set; }
        public string WebService { get; set; }
    }
}
