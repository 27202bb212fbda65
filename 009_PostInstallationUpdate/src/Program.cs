/*
 * Creates an ExecutePostInstallationUpdates object and calls ExcuteUpdates; any exception is
 * caught and its message passed to MigrationCommon.AbortInstaller.
 */
using System;
using System.EnterpriseServices;
using MigrationCommonWS;

namespace PostInstallationUpdate
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {

                ExecutePostInstallationUpdates obj = null;
                obj = new ExecutePostInstallationUpdates();
                obj.ExcuteUpdates();
            }

            catch (Exception ex)
            {
                // Only ex.Message goes into the abort text, so the stack trace and inner
                // exceptions are left out.
                MigrationCommon.AbortInstaller("Aborting installer as exception occurred. Exception - > " + ex.Message);
            }
        }
    }



}
