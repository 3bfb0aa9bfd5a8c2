/*
 * Adds two custom steps to an installer class: after install it copies Microsoft.mshtml.dll from
 * the installed assembly's folder into three sibling folders, and before uninstall it stops a
 * running "wnersa" process. InitializeComponent attaches both steps to the AfterInstall and
 * BeforeUninstall events. Install, Commit, Uninstall and Rollback only pass through to the base
 * Installer.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.ComponentModel;
using System.IO;

namespace NorvevoStandAlone
{
    /// <summary>
    /// RunInstaller(true) lets installer tools such as InstallUtil, or a setup project's custom
    /// actions, find and run this class.
    /// </summary>
    [RunInstaller(true)]
    public class NorvevoStanaloneInstaller : Installer
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if ((disposing) && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Called once from the constructor, so each handler is subscribed exactly once per
        /// instance.
        /// </summary>
        private void InitializeComponent()
        {
            this.BeforeUninstall += new System.Configuration.Install.InstallEventHandler(OnBeforeUninstall);
            this.AfterInstall += new System.Configuration.Install.InstallEventHandler(OnAfterInstall);
        }

        public NorvevoStanaloneInstaller()
            : base()
        {
            InitializeComponent();
        }

        public override void Install(IDictionary savedState)
        {
            base.Install(savedState);
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand)]
        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand)]
        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand)]
        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand)]
        private void OnAfterInstall(object sender, System.Configuration.Install.InstallEventArgs e)
        {
            InstallContext context = this.Context;
            // The install context's "assemblypath" parameter names the installed assembly file,
            // and GetDirectoryName reduces it to its folder.
            string applocation = Path.GetDirectoryName(context.Parameters["assemblypath"]);
            string destfile = applocation + "\\Microsoft.mshtml.dll";

            // Replace changes every occurrence of the folder name in the full path, so
            // C:\Apps\NorvevoStandAlone\Microsoft.mshtml.dll becomes
            // C:\Apps\NorvevoBHO\Microsoft.mshtml.dll. If the name is absent, source and target
            // are the same path and the copy throws, which is ignored.
            string destfile2 = destfile.Replace("NorvevoStandAlone", "NorvevoBHO");
            try
            {
                // File.Copy without overwrite throws if the target exists or its folder is
                // missing. Each copy has its own empty catch, so one failure does not stop the
                // next copy.
                File.Copy(destfile, destfile2);
            }
            catch (Exception)
            {
            }
            destfile2 = destfile.Replace("NorvevoStandAlone", "NorvevoIEBar");
            try
            {
                File.Copy(destfile, destfile2);
            }
            catch (Exception)
            {
            }
            destfile2 = destfile.Replace("NorvevoStandAlone", "NorvevoToolbar");
            try
            {
                File.Copy(destfile, destfile2);
            }
            catch (Exception)
            {
            }
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand)]
        private void OnBeforeUninstall(object sender, System.Configuration.Install.InstallEventArgs e)
        {
            System.Diagnostics.Process[] processes;

            // GetProcessesByName takes the name without ".exe". Only the first match is killed, so
            // any other instances keep running.
            processes = System.Diagnostics.Process.GetProcessesByName("wnersa");
            if (processes.Length > 0)
            {
                processes[0].Kill();
            }
        }
    }
}
