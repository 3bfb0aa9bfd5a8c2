/*
 * Acts as the entry point: it stops if the service check reports a running instance, runs a
 * one-time per-user setup, checks the licence and then opens the main form. The setup is guarded
 * by a signature file and has three steps. It registers two Internet Explorer context-menu
 * entries, on Windows major version 6 copies internal files and clears two registry Enum subkeys,
 * and sets a browser emulation value for wnersa.exe. Any exception skips the rest of the setup and
 * leaves no signature file, so the setup runs again on the next start.
 */
using System;
using System.Windows.Forms;
using System.IO;
using FavCommonData;
using Microsoft.Win32;
using FavBush;

namespace NorvevoStandAlone
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            if (SystemData.IsServiceRunning())
            {
                MessageBox.Show("What'sNewer Service is already running!", "Running confirmation",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Set before the try, so it tells the main form that setup was attempted this run, not
            // that it succeeded.
            bool bHasPatched = false;
            string PatchSignature = FavCommonData.SystemData.BasicApplicationDataPath + "NorvevoRegPatch.sgn";
            if (!File.Exists(PatchSignature))
            {
                bHasPatched = true;
                try
                {
                    RegisterIEMenuExtentions();
                    if (Environment.OSVersion.Version.Major == 6) VistaPatch();
                    SetIE8RenderingMode();
                    // The signature file is created last, so only a run where every step succeeded
                    // marks setup as done. Repeated runs are tolerated because the registry writes
                    // replace earlier values and the file copies overwrite.
                    FileStream fs = File.Create(PatchSignature);
                    fs.Close();
                }
                catch (Exception)
                {
                }
            }

            // The licence check comes after setup, so an unlicensed run still leaves the registry
            // changes and the signature file in place.
            if (!FavBusher.CheckAndConfirmLicence())
            {
                return;
            }

            Application.Run(new NorvevoMainForm(bHasPatched));
        }

        static private void RegisterIEMenuExtentions()
        {
            // The key is opened writable because subkeys are added to it; if it is missing,
            // CreateSubKey creates it instead.
            RegistryKey rkmenuext = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Internet Explorer\\MenuExt", true);
            if (rkmenuext == null)
            {
                rkmenuext = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Internet Explorer\\MenuExt");
            }

            if (rkmenuext == null)
                return;

            // CreateSubKey also opens an existing key, so later runs overwrite the same entry. The
            // default value points to a handler page under InternalFilesPath, and "Contexts" holds
            // a bit mask of where the entry appears.
            RegistryKey rEntry = rkmenuext.CreateSubKey("What'sNewer - Add Filter");
            rEntry.SetValue(null, FavCommonData.SystemData.InternalFilesPath + "SetFilterMenuHandler.htm");
            rEntry.SetValue("Contexts", 47, RegistryValueKind.DWord);
            rEntry.Close();
            rEntry = rkmenuext.CreateSubKey("What'sNewer - Remove Filter");
            rEntry.SetValue(null, FavCommonData.SystemData.InternalFilesPath + "RemoveFilterMenuHandler.htm");
            rEntry.SetValue("Contexts", 47, RegistryValueKind.DWord);
            rEntry.Close();
            rkmenuext.Close();
        }

        static private void VistaPatch()
        {
            if (!Directory.Exists(FavCommonData.SystemData.ApplicationDataPath))
                Directory.CreateDirectory(FavCommonData.SystemData.ApplicationDataPath);
            if (!Directory.Exists(FavCommonData.SystemData.InternalFilesPath))
                Directory.CreateDirectory(FavCommonData.SystemData.InternalFilesPath);

            // The source is a fixed folder under roaming application data. If that folder is
            // missing, GetFiles throws into Main's catch, which skips the remaining setup steps
            // and the signature file. Only top-level files are copied.
            string ExeFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Whatsnewer\\_InternalFiles";
            string [] files = Directory.GetFiles(ExeFilesPath);
            foreach(string file in files)
            {
                string fName = Path.GetFileName(file);
                // Overwrite is true, so files already present in InternalFilesPath are replaced on
                // a rerun.
                File.Copy(ExeFilesPath + "\\" + fName, FavCommonData.SystemData.InternalFilesPath + fName, true);
            }

            try
            {
                {
                    // CreateSubKey creates the category key if it is missing, so the only failure
                    // expected here is DeleteSubKey.
                    string strKeyPath = "Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Discardable\\PostSetup\\Component Categories\\{00021493-0000-0000-C000-000000000046}";
                    // DeleteSubKey throws if "Enum" is absent. Each key has its own try, so the
                    // second key is still handled, and each key is closed either way.
                    using (RegistryKey rkPath = Registry.CurrentUser.CreateSubKey(strKeyPath))
                        rkPath.DeleteSubKey("Enum");
                }
            }
            catch (Exception)
            {
            }
            try
            {
                {
                    // Same as the first key, except for the category GUID.
                    string strKeyPath = "Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Discardable\\PostSetup\\Component Categories\\{00021494-0000-0000-C000-000000000046}";
                    using (RegistryKey rkPath = Registry.CurrentUser.CreateSubKey(strKeyPath))
                        rkPath.DeleteSubKey("Enum");
                }
            }
            catch (Exception)
            {
            }
        }

        static private void SetIE8RenderingMode()
        {
            // Opened writable, and created if missing, so the value can be set below.
            RegistryKey rkIEPath = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION", true);
            if (rkIEPath == null)
            {
                rkIEPath = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION");
            }
            if (rkIEPath == null)
            {
                return;
            }
            // FEATURE_BROWSER_EMULATION values are named by executable file name, so the setting
            // applies to any process run as wnersa.exe for this user.
            rkIEPath.SetValue("wnersa.exe", 8000, RegistryValueKind.DWord);
            rkIEPath.Close();
        }
    }
}
