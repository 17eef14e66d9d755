/*
 * Returns a per-machine identifier kept as a GUID under a registry key in HKEY_LOCAL_MACHINE,
 * creating the key and the value on first use. Once read or generated, the value is cached in a
 * static field, so later calls skip the registry.
 */
using Microsoft.Win32;
using System;

namespace Utility
{
    public class HardWareInfo
    {
        private static string HardwareID = "";
        public static String GetUUID()
        {
            // Until a value has been cached, every call goes back to the registry.
            if(HardwareID.Length > 0)
            {
                return HardwareID;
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
                        // The key is reopened writable because SetValue needs write access.
                        CrmSubKey.Close();
                        CrmSubKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\SysaRioIntegrator", true);
                        // HardwareID is assigned before SetValue. If the write fails, the
                        // generated GUID stays cached for this process but is not stored.
                        HardwareID = Guid.NewGuid().ToString();
                        CrmSubKey.SetValue("HardwareID", HardwareID);
                    }
                    else
                    {
                        HardwareID = CrmSubKey.GetValue("HardwareID").ToString();
                    }
                    CrmSubKey.Close();
                }
                catch (Exception ex)
                {
                    // Registry errors, such as lacking rights under HKEY_LOCAL_MACHINE, are
                    // printed, and the method returns whatever HardwareID holds.
                    Console.WriteLine(ex.Message);
                }
            }
            catch(Exception)
            {

            }
            return HardwareID;
        }
    }
}
