// Stand-in for the node's assembly loader (Node.Core.Common.DllManager).
using System;
using System.IO;
using System.Reflection;

namespace Node.Core.Common
{
    public class DllManager
    {
        /// <summary>
        /// Loads the assembly from the path as given, else relative to the application base
        /// directory, and returns a new instance of the named class.
        /// </summary>
        public object GetClass(string dllFullName, string classFullName)
        {
            string path = dllFullName;
            if (!File.Exists(path))
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dllFullName);
            if (!File.Exists(path))
                throw new Exception("can't find the assembly '" + dllFullName + "'!");

            Type type = Assembly.LoadFrom(path).GetType(classFullName);
            if (type == null)
                throw new Exception("can't find the class '" + classFullName + "' in '" + dllFullName + "'!");
            return Activator.CreateInstance(type);
        }
    }
}
