/*
 * Supplies the cloud API base URL from the SysaRioAPIURL app setting, else a built-in default.
 */
namespace BusinessLogic
{
    public class IntegrationConstant
    {
        public IntegrationConstant()
        {

        }
        public static string SysaRioAPIURL = System.Configuration.ConfigurationManager.AppSettings["SysaRioAPIURL"] ?? "http://52.200.118.137:9132/api";


    }
}
