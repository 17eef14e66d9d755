using Microsoft.Win32;
using System;

namespace Utility
{
    public class HardWareInfo
    {
        private static string WindowsUUID = "";
        public static String GetUUID()
        {
            if(WindowsUUID.Length > 0)
            {
                return WindowsUUID;
            }
            try
            {
                RegistryKey CrmSubKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\SysaRioIntegrator",false);
                try
                {
                    if(CrmSubKey == null)
                    {
                        CrmSubKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\SysaRioIntegrator", true);
                        CrmSubKey = Registry.LocalMachine.CreateSubKey("SOFTWARE\\SysaRioIntegrator");
                    }
                    if (CrmSubKey.GetValue("HardwareID") == null)
                    {
                        CrmSubKey.Close();
                        CrmSubKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\SysaRioIntegrator", true);
                        WindowsUUID = Guid.NewGuid().ToString();
                        CrmSubKey.SetValue("HardwareID", WindowsUUID);
                    }
                    else
                    {
                        WindowsUUID = CrmSubKey.GetValue("HardwareID").ToString();
                    }
                    CrmSubKey.Close();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            catch(Exception)
            {

            }
            return WindowsUUID;
        }
    }
}
