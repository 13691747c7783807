using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataFlow.Component.Interface;
using Node.Core.API;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DataFlow.PlugIn.Common.Tests
{
    /// <summary>
    /// Runs steps the way the engine does, and reads what they left in the node's store.
    /// </summary>
    public static class Steps
    {
        private static readonly Random random = new Random();

        public static OperationLog NewLog()
        {
            return new OperationLog { OperationLogID = random.Next(1, int.MaxValue).ToString(), TransactionID = "_" + Guid.NewGuid(), UserName = "tester", OperationName = "OP" };
        }

        public static IActionParameter Par(string name, object value)
        {
            return new ActionParameter { ParameterName = name, ParameterValue = value };
        }

        /// <summary>
        /// A value that arrives as the output of a previous step named name.
        /// </summary>
        public static IActionParameter Previous(string parameter, string name, object value)
        {
            return Par(parameter, Par(name, value));
        }

        public static IActionParameter Run(IActionComponent step, OperationLog log, params IActionParameter[] input)
        {
            step.AliasName = step.GetType().Name;
            return step.Execute(input.ToList(), log);
        }

        public static Exception Fails(IActionComponent step, OperationLog log, params IActionParameter[] input)
        {
            return Assert.ThrowsAny<Exception>(() => Run(step, log, input));
        }

        /// <summary>
        /// The operation log entries of this run: status and message.
        /// </summary>
        public static List<string[]> Entries(OperationLog log)
        {
            return File.ReadAllLines(Data(Logging.FileName)).Select(line => line.Split('\t'))
                .Where(f => f.Length == 5 && f[1] == log.OperationLogID).Select(f => new[] { f[2], f[4] }).ToList();
        }

        public static string Data(params string[] names)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NodeData", Path.Combine(names));
        }

        public static string TestFile(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);
        }
    }
}
