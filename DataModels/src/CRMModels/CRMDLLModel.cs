/*
 * Describes a loadable CRM integration: the DLL and class to use, the CRM versions it supports,
 * and where to download it.
 */
using System.Collections.Generic;

namespace DataModels.CRMModels
{
    public class CRMDLLModel
    {
        public string CRMName { get; set; }
        public string DLLName { get; set; }
        public string ClassName { get; set; }
        public List<string> SupportedVersion { get; set; }
        public string DownloadURL { get; set; }
    }
}
