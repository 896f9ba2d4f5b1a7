/*
 * Removes the per-user MotoDRPlayer data folder when the program is uninstalled, after the base
 * uninstall step.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;

namespace UninstallAction
{
    /// <summary>
    /// Lets installer tooling find and run this class.
    /// </summary>
    [RunInstaller(true)]
    public class UninstallActionCls : Installer
    {

        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            base.Uninstall(savedState);
            String appDirFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\MotoDRPlayer";
            try
            {
                // Deletes recursively; any exception, such as a missing folder, is ignored so
                // uninstall still completes.
                System.IO.Directory.Delete(appDirFolder, true);
            }
            catch (Exception)
            {
            }
        }
    }
}
