/*
 * The auth thread's work: sends the sign-in to the vendor API and keeps its answer, or the
 * exception, for ConnectWorker_DoWork to read after Join.
 */
using System;
using DataModels.SysaRioModel;

public sealed partial class LoginForm
{
    private sealed partial class AuthWorkState
    {
        /// <summary>
        /// The request carries the user name in ApiKey and the password in LocationId.
        /// </summary>
        public void Authenticate()
        {
            try
            {
                authDetails = owner.cloudAPIHandler.Auth(new AuthRequest { ApiKey = owner.txtbxUsername.Text.Trim(), LocationId = owner.txtbxPassword.Text, HardwareID = machineId });
                authenticated = authDetails != null;
            }
            catch (Exception ex)
            {
                error = ex;
            }
        }
    }
}
