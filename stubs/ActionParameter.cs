// Stand-in for the node's parameter class (Node.Core.API.ActionParameter) that the engine hands to steps.
using DataFlow.Component.Interface;

namespace Node.Core.API
{
    public class ActionParameter : IActionParameter
    {
        public string ParameterName { get; set; }
        public string ParameterType { get; set; }
        public object ParameterValue { get; set; }
        public ActionParameterDirection Direction { get; set; }
    }
}
