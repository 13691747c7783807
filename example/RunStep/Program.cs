/*
 * Runs a single step class from the DataFlow.PlugIn.Common assembly outside the engine. Main
 * creates the step by reflection and fills an OperationLog with a new transaction id and the
 * current user. It then sorts each further argument into the step's alias, a log field or an input
 * parameter. Parameter wraps a value as an input and records its runtime type. Previous loads a
 * file or a folder given with @, and Show passes Execute's result to Write or prints it. The exit
 * code is 0 on success, 1 when the step or the output writing throws, and 2 without arguments.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using DataFlow.Component.Interface;
using Node.Core.API;
using Node.Core.Document;

namespace RunStep
{
    /// <summary>
    /// The engine's part: runs one step from the command line.
    ///   mono RunStep.exe StepClass [--LogField=value]... [name=value]...
    /// A --LogField sets a field of the operation log (OperationLogID, TransactionID, OperationName,
    /// UserName, RequestedIP, SecureToken, WebService) or the step's AliasName. A value @file passes
    /// the file as a previous step's output; @folder/ passes its files as documents. Text output goes
    /// to standard output, everything else to standard error.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: mono RunStep.exe StepClass [--LogField=value]... [name=value]...");
                return 2;
            }
            // The argument "X" resolves to the type "DataFlow.PlugIn.Common.X,
            // DataFlow.PlugIn.Common". Because throwOnError is true, an unknown name throws here,
            // and this is ahead of the try that maps failures to exit code 1.
            IActionComponent step = (IActionComponent)Activator.CreateInstance(Type.GetType("DataFlow.PlugIn.Common." + args[0] + ", DataFlow.PlugIn.Common", true));
            // The alias defaults to the class name, and a later --AliasName argument replaces it.
            step.AliasName = args[0];
            // OperationLogID is always "1" and TransactionID is "_" followed by a GUID. The other
            // log fields stay null unless an argument sets them.
            OperationLog opLog = new OperationLog { OperationLogID = "1", TransactionID = "_" + Guid.NewGuid(), UserName = Environment.UserName };
            List<IActionParameter> input = new List<IActionParameter>();
            foreach (string arg in args.Skip(1))
            {
                // The argument is split at the first '=', so "a=b=c" gives the name "a" and the
                // value "b=c". An argument without '=' gets the value "".
                int eq = arg.IndexOf('=');
                string name = eq < 0 ? arg : arg.Substring(0, eq);
                string value = eq < 0 ? "" : arg.Substring(eq + 1);
                // --AliasName is tested first because it belongs to the step and not to the log.
                // Any other --Name looks up an OperationLog property ignoring case, so --username
                // works. An unknown name makes GetProperty return null and the SetValue call
                // throw. An @value is wrapped twice: its input parameter holds the ActionParameter
                // built by Previous.
                if (name == "--AliasName")
                    step.AliasName = value;
                else if (name.StartsWith("--"))
                    typeof(OperationLog).GetProperty(name.Substring(2), BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance).SetValue(opLog, value);
                else
                    input.Add(Parameter(name, value.StartsWith("@") ? (object)Previous(value.Substring(1)) : value));
            }
            // The id goes to standard error so that standard output carries only the step's text
            // output.
            Console.Error.WriteLine("transaction: " + opLog.TransactionID);

            try
            {
                // An exception from Execute or from writing the output files ends the run with
                // only its message and exit code 1.
                Show(step.Execute(input, opLog));
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("failed: " + ex.Message);
                return 1;
            }
        }

        private static ActionParameter Parameter(string name, object value)
        {
            // ParameterType is the runtime type name, for example "System.String" for plain text,
            // "System.Byte[]" for a file and "Node.Core.API.ActionParameter" for an @ argument.
            return new ActionParameter { ParameterName = name, ParameterType = value.GetType().FullName, ParameterValue = value, Direction = ActionParameterDirection.Input };
        }

        /// <summary>
        /// A file or a folder's files as a previous step's output parameter.
        /// </summary>
        private static ActionParameter Previous(string path)
        {
            // Only a trailing "/" marks a folder. "@out/result.xml" becomes the parameter
            // "result.xml" holding the file's bytes.
            if (!path.EndsWith("/"))
                return Parameter(Path.GetFileName(path), File.ReadAllBytes(path));

            // The Logger instance serves only to reach GetFileType, which sets each document's
            // type from its file name.
            DataFlow.PlugIn.Common.BaseComponent typer = new DataFlow.PlugIn.Common.Logger();
            // Only the folder's own files are taken, without subfolders, sorted by path.
            NodeDocument[] documents = Directory.GetFiles(path).OrderBy(f => f).Select(f => new NodeDocument
            {
                name = Path.GetFileName(f),
                type = typer.GetFileType(Path.GetFileName(f)),
                content = File.ReadAllBytes(f)
            }).ToArray();
            // "@docs/" is named "docs" after the trailing slash is trimmed.
            return Parameter(Path.GetFileName(path.TrimEnd('/')), documents);
        }

        private static void Show(IActionParameter output)
        {
            // The step may return null or a parameter without a value; both end the run normally
            // with exit code 0.
            if (output == null || output.ParameterValue == null)
            {
                Console.Error.WriteLine("output: null");
                return;
            }
            Console.Error.WriteLine("output: " + output.ParameterName);
            object value = output.ParameterValue;
            // A byte array is written to a file named after the output parameter. Each document of
            // an array is written under its own name. The files go to the current directory.
            if (value is byte[])
                Write(output.ParameterName, (byte[])value);
            else if (value is NodeDocument[])
            {
                foreach (NodeDocument document in (NodeDocument[])value)
                    Write(document.name, document.content);
            }
            else if (value is DataSet)
                Console.WriteLine(((DataSet)value).GetXml());
            else
                Console.WriteLine(value);
        }

        /// <summary>
        /// WriteAllBytes replaces an existing file of the same name. The full path is reported
        /// because the name is relative to the current directory.
        /// </summary>
        private static void Write(string file, byte[] content)
        {
            File.WriteAllBytes(file, content);
            Console.Error.WriteLine("wrote " + Path.GetFullPath(file) + " (" + content.Length + " bytes)");
        }
    }
}
