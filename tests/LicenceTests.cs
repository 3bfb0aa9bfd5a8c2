/*
 * Drives FavBusher's start-up licence check against a licence file and its registry copy,
 * rewriting the file to move the install date and the hardware fingerprint. ReadLic and WriteLic
 * mirror each other field by field: a BinaryReader/BinaryWriter layout protected for the current
 * user with ProtectedData. Any change to field order or types must be made in both. Each test
 * first calls FirstStart to remove both copies and create a fresh trial. It then shifts the
 * licence state and checks the version string, the licence fields and the dialogs the DialogCloser
 * saw.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using FavBush;
using FavCommonData;
using Microsoft.Win32;
using Xunit;

namespace Norvevo.Tests
{
    /// <summary>
    /// The licence check as the program runs it at start. Dates and fingerprints are changed only
    /// inside the licence file the code itself wrote.
    /// </summary>
    public class LicenceTests
    {
        /// <summary>
        /// Registry key whose figyou value holds the licence copy; FirstStart and the restore test
        /// rely on it.
        /// </summary>
        private const string ExplorerKey = "Software\\Microsoft\\Windows\\CurrentVersion\\Explorer";
        private static readonly string LicFile = TestData.Root + "norvevo.lic";

        /// <summary>The fields of norvevo.lic, in the order the code writes them.</summary>
        private class LicFields
        {
            public string Version;
            public bool Registered;
            public string Guid;
            public DateTime InstallDate;
            public bool Activated;
            /// <summary>
            /// Exactly ten fingerprint entries: ReadLic reads ten strings and WriteLic writes every
            /// element, so the array length must match the file.
            /// </summary>
            public string[] Hardware = new string[10];
        }

        private static LicFields ReadLic()
        {
            // Unprotects with the current user's scope; data protected under another user account
            // cannot be unprotected here and throws.
            byte[] plain = ProtectedData.Unprotect(File.ReadAllBytes(LicFile), new byte[7], DataProtectionScope.CurrentUser);
            BinaryReader r = new BinaryReader(new MemoryStream(plain));
            LicFields f = new LicFields();
            f.Version = r.ReadString();
            f.Registered = r.ReadBoolean();
            f.Guid = r.ReadString();
            // The date is stored as three Int32 values (year, month, day), so the time of day is
            // lost and InstallDate always reads back at midnight.
            f.InstallDate = new DateTime(r.ReadInt32(), r.ReadInt32(), r.ReadInt32());
            f.Activated = r.ReadBoolean();
            for (int i = 0; i < 10; i++)
                f.Hardware[i] = r.ReadString();
            return f;
        }

        private static void WriteLic(LicFields f)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write(f.Version);
            w.Write(f.Registered);
            w.Write(f.Guid);
            w.Write(f.InstallDate.Year);
            w.Write(f.InstallDate.Month);
            w.Write(f.InstallDate.Day);
            w.Write(f.Activated);
            foreach (string h in f.Hardware)
                w.Write(h);
            // Flush pushes buffered writer output into the stream before ms.ToArray takes the
            // bytes.
            w.Flush();
            File.WriteAllBytes(LicFile, ProtectedData.Protect(ms.ToArray(), new byte[7], DataProtectionScope.CurrentUser));
        }

        private static void FirstStart()
        {
            File.Delete(LicFile);
            // Both the file and its registry copy are removed, so the check sees a first start
            // instead of restoring an old licence. CreateSubKey opens or creates the key, and
            // DeleteValue with false does not throw when the value is missing.
            Registry.CurrentUser.CreateSubKey(ExplorerKey).DeleteValue("figyou", false);
            Assert.True(FavBusher.CheckAndConfirmLicence());
        }

        private static void InstalledDaysAgo(int days)
        {
            LicFields f = ReadLic();
            // Only the date moves; the version, GUID, activation and fingerprint keep what the
            // program wrote.
            f.InstallDate = DateTime.Today.AddDays(-days);
            WriteLic(f);
        }

        [Fact]
        public void FirstStartWritesATrialLicenceAndItsRegistryCopy()
        {
            FirstStart();
            Assert.Equal("Version 1.0 Trial - 30 days left", SystemData.AboutVersionString);
            LicFields f = ReadLic();
            Assert.Equal(FavBusher.LicVersionID, f.Version);
            Assert.Equal(DateTime.Today, f.InstallDate);
            Assert.False(f.Activated);
            // The licence server does not answer here, so the copy stays unregistered.
            Assert.False(f.Registered);
            Assert.True(FavBusher.IsTrial());

            // The registry copy restores a deleted file.
            byte[] copy = (byte[])Registry.CurrentUser.OpenSubKey(ExplorerKey).GetValue("figyou");
            // The registry copy holds the same protected bytes as the file, so after the file is
            // deleted the next check can restore it.
            Assert.Equal(File.ReadAllBytes(LicFile), copy);
            File.Delete(LicFile);
            Assert.True(FavBusher.CheckAndConfirmLicence());
            Assert.True(File.Exists(LicFile));
            Assert.StartsWith("Version 1.0 Trial ", SystemData.AboutVersionString);
        }

        [Fact]
        public void LaterStartCountsTheDaysFromTheInstallDate()
        {
            FirstStart();
            InstalledDaysAgo(10);
            // The expected count is 31 minus the days since the install date, rounded. At 06:00
            // with an install ten days ago, 31 - 10.25 = 20.75 rounds to 21. Convert.ToInt32
            // rounds exact halves to the even neighbour.
            int expected = Convert.ToInt32(31.0 - (DateTime.Now - DateTime.Today.AddDays(-10)).TotalDays);
            using (DialogCloser closer = new DialogCloser(form => DialogResult.Cancel))
            {
                Assert.True(FavBusher.CheckAndConfirmLicence());
                // closer.Shown lists the dialogs the closer saw; at ten days there are none.
                Assert.Empty(closer.Shown);
            }
            Assert.Equal("Version 1.0 Trial " + expected + " days left", SystemData.AboutVersionString);
        }

        [Fact]
        public void LastDaysRemindAndAnExpiredTrialEndsUnlessActivated()
        {
            FirstStart();
            // Twenty-seven days in brings the reminder, yet answering Cancel still lets the
            // program start.
            InstalledDaysAgo(27);
            using (DialogCloser closer = new DialogCloser(form => DialogResult.Cancel))
            {
                Assert.True(FavBusher.CheckAndConfirmLicence());
                Assert.Equal(new[] { "RemindTrialDlg" }, closer.Shown.ToArray());
            }

            // At forty days the trial has run out: the check returns false and only the completion
            // dialog appears.
            InstalledDaysAgo(40);
            using (DialogCloser closer = new DialogCloser(form => DialogResult.Cancel))
            {
                Assert.False(FavBusher.CheckAndConfirmLicence());
                Assert.Equal(new[] { "CompleteTrialDlg" }, closer.Shown.ToArray());
            }
            // Choosing to activate opens the activation; closing it unactivated still ends the program.
            using (DialogCloser closer = new DialogCloser(form => form is CompleteTrialDlg ? DialogResult.OK : DialogResult.Cancel))
            {
                Assert.False(FavBusher.CheckAndConfirmLicence());
                Assert.Equal(new[] { "CompleteTrialDlg", "ActivationDlg" }, closer.Shown.ToArray());
            }
            using (DialogCloser closer = new DialogCloser(form => DialogResult.Cancel))
            {
                // The runtime recheck takes the same expired path as the start check and shows the
                // same dialog.
                Assert.False(FavBusher.RecheckLicenceOnRuntime());
                Assert.Equal(new[] { "CompleteTrialDlg" }, closer.Shown.ToArray());
            }
        }

        private static void ChangeHardware(int fields)
        {
            LicFields f = ReadLic();
            // Overwrites the first fields entries of the fingerprint, so 4 changes four of the ten
            // and 6 changes six.
            for (int i = 0; i < fields; i++)
                f.Hardware[i] = "changed " + i;
            WriteLic(f);
        }

        [Fact]
        public void ActivatedCopyComparesTheHardwareFingerprint()
        {
            FirstStart();
            // Marks the fresh licence activated; the fingerprint read right after is the one later
            // checks compare against.
            FavBusher.OnActivationSuccess();
            string[] fingerprint = ReadLic().Hardware;

            Assert.True(FavBusher.CheckAndConfirmLicence());
            Assert.Equal("Version 1.0 Activated", SystemData.AboutVersionString);

            // Four of ten changed is minor: still activated, and the live fingerprint is saved.
            ChangeHardware(4);
            Assert.True(FavBusher.CheckAndConfirmLicence());
            Assert.Equal("Version 1.0 Activated", SystemData.AboutVersionString);
            // After a minor change the stored fingerprint is rewritten with the live one, so it
            // again equals what was read right after activation.
            Assert.Equal(fingerprint, ReadLic().Hardware);

            // Six changed is major: declining ends the program, going on starts a new trial.
            ChangeHardware(6);
            using (DialogCloser closer = new DialogCloser(form => DialogResult.Cancel))
            {
                Assert.False(FavBusher.CheckAndConfirmLicence());
                Assert.Equal(new[] { "HardwareChangedDlg" }, closer.Shown.ToArray());
            }
            using (DialogCloser closer = new DialogCloser(form => DialogResult.OK))
            {
                // Answering OK to the hardware dialog drops the activation and starts a fresh
                // trial, as the asserts below show.
                Assert.True(FavBusher.CheckAndConfirmLicence());
            }
            Assert.Equal("Version 1.0 Trial - 30 days left", SystemData.AboutVersionString);
            Assert.False(ReadLic().Activated);
            Assert.True(FavBusher.IsTrial());
        }
    }
}
