/*
 * Lists keys for stored path, database, server and password settings, each with an explicit
 * integer value from 0 to 7.
 */
namespace DataModels.CRMModels
{
    public enum DataPathConfigVariables
    {
        DataFolderPath = 0,
        DataFilePath = 1,
        DataSQLPath = 2,
        DataODBCPath = 3,
        DatabaseName=4,
        EagleSoftServerIP = 5,
        PMSUserPass = 6,
        PMSDBPass = 7
       
    }
}
