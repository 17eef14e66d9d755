/*
 * Runs a public instance method of a class in a DLL by reflection and returns its result,
 * reporting failure through a flag and reason text instead of exceptions.
 */
using AppLogger;
using DataModels;
using System;
using System.IO;
using System.Reflection;

namespace BusinessLogic
{
  public   class AssemblyManager
    {
        public AssemblyManager()
        {

        }
        public bool ExecuteFromDll(string AppPath, string DLLName, string ClassName, string MethodName, object[] parameterdata, string BusinessID, string UserID,out object outobject, out string errorreason)
        {
            bool status = false;

            outobject = new object();
            
            errorreason = string.Empty;
            try
            {

                string dllpath = Path.Combine(AppPath, DLLName);
                if (File.Exists(dllpath))
                {
                    // Assembly.LoadFile needs an absolute path, so AppPath must be rooted. GetType
                    // returns null for an unknown or not fully qualified class name, which makes
                    // CreateInstance throw into the catch below.
                    Type type = Assembly.LoadFile(dllpath).GetType(ClassName);
                    var obj = Activator.CreateInstance(type);
                    // A void method yields null here. Errors inside the invoked method arrive as
                    // TargetInvocationException, whose message becomes errorreason.
                    outobject = type.GetMethod(MethodName, System.Reflection.BindingFlags.Public | BindingFlags.Instance).Invoke(obj, parameterdata);
                    status = true;

                }
                else
                {
                    status = false;
                    errorreason = "DLL is not available in the path " + dllpath;
                }
            }

            catch (Exception ex)
            {
                errorreason = ex.Message;
                FileLogger.AppendLog(BusinessID, UserID, "Assembly Manager", MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, ex.Message);
            }

            return status;
        }
    }
}
