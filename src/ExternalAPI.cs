/*
 * Runs another action component that is loaded at run time. Execute reads "dllFullName" and
 * "classFullName" and gets an instance from DllManager.GetClass. It passes that component every
 * other input parameter, this component's alias and the same operation log, then returns the
 * component's result as its own.
 */
using System;
using System.Collections.Generic;
using DataFlow.Component.Interface;
using Node.Core.Data;  

using Node.Core.Data.Interfaces;
using Node.Core.Document; 

using Node.Core.Common;

namespace DataFlow.PlugIn.Common 
{
    public class ExternalAPI : BaseComponent, IActionComponent
    {
        public ExternalAPI() : base() { }

        public IActionParameter Execute(List<IActionParameter> input, IActionOperationLog opLog)
        {
            this.ActionOperationLog = opLog;
            this.InputParameter = input;

            try
            {
                IActionParameter dllFullName = this.GetActionParameter(input, "dllFullName");
                IActionParameter classFullName = this.GetActionParameter(input, "classFullName");

                if (dllFullName == null
                    || classFullName == null
                    )
                {
                    throw new Exception("Can't find the proper setting for external API!");
                }

                DllManager dllMgr = new DllManager();
                object oc = dllMgr.GetClass(string.Concat(dllFullName.ParameterValue), string.Concat(classFullName.ParameterValue));
                // The cast throws InvalidCastException if the loaded class does not implement
                // IActionComponent.
                IActionComponent ac = (IActionComponent)oc;

                List<IActionParameter> lstParam = new List<IActionParameter>();
                foreach (IActionParameter ap in input)
                {
                    // Parameters are matched by reference, so only the two objects found above are
                    // left out. Another parameter that happens to carry one of those names is
                    // still forwarded.
                    if ( ap != dllFullName && ap != classFullName )
                        lstParam.Add(ap);
                }

                ac.AliasName = this.AliasName;
                this.OutputParameter = ac.Execute(lstParam, opLog);

                this.WriteLog("The calling external API process is done.");       

                return this.OutputParameter;
            }
            catch (Exception ex)
            {
                this.WriteFault("There is a problem in external API process.", ex);
                throw ex;
            }
        }
    }
}
