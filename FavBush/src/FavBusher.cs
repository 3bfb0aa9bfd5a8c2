/*
 * Keeps a 30-day trial and an activation flag for the application. The state is stored as a
 * DPAPI-protected blob in a licence file under SystemData.ApplicationDataPath and is mirrored to a
 * binary value under the current user's registry. At startup, CheckAndConfirmLicence restores the
 * file from the registry copy if needed and loads it. For an activated copy it then compares a
 * fresh hardware fingerprint against the stored one; otherwise it works out the trial days left
 * and shows reminder or expiry dialogs. All state is held in static fields shared by every method.
 * SaveLicData writes the fields in exactly the order LoadLicData reads them back.
 */
using System;
using System.Text;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Security.Cryptography;
using FavCommonData;
using System.IO;
using System.Management;
using System.Net;

namespace FavBush
{
	public class FavBusher
	{
		/// <summary>
		/// Replaced by InitLicData with a fresh GUID or by LoadLicData from the stored string, and
		/// sent to the server as the guid query parameter in RegisterInstalledCopy.
		/// </summary>
		public static Guid InstallationID = new Guid();

		/// <summary>
		/// Only year, month and day are persisted, so after LoadLicData the time of day is
		/// midnight, which shifts the fractional day count used in the days-left formulas.
		/// </summary>
		private static DateTime InstalltionDate = new DateTime();

		private static bool Activated = false;

		/// <summary>
		/// Set true only when the server reply carries the expected result marker; while false,
		/// CheckAndConfirmLicence and RecheckLicenceOnRuntime retry registration before computing
		/// the trial days.
		/// </summary>
		private static bool InstalledCopyRegistered = false;

		/// <summary>
		/// Snapshot of hardware and OS identifiers compared field by field in CheckHDData;
		/// RetriveHDData sets each field to "undefined" when its WMI query fails.
		/// </summary>
		public class HDData
		{
			public string HardDriveSerial;

			public string MACAddress;

			public string WindowsID;

			public string BIOSSerial;

			public string CPUName;

			public string CPUVersion;

			public string CPUSpeed;

			public string VideoCard;

			public string SoundCard;

			public string MotherboadVersion;

			/// <summary>
			/// Shallow field copy, used to keep the stored fingerprint before RetriveHDData
			/// overwrites CompHDData in place.
			/// </summary>
			public HDData Clone()
			{
				HDData hdData = new HDData();
				hdData.HardDriveSerial = HardDriveSerial;
				hdData.MACAddress = MACAddress;
				hdData.WindowsID = WindowsID;
				hdData.BIOSSerial = BIOSSerial;
				hdData.CPUName = CPUName;
				hdData.CPUVersion = CPUVersion;
				hdData.CPUSpeed = CPUSpeed;
				hdData.VideoCard = VideoCard;
				hdData.SoundCard = SoundCard;
				hdData.MotherboadVersion = MotherboadVersion;
				return hdData;
			}
		}

		/// <summary>
		/// Written first in every saved blob; LoadLicData compares against it to tell the current
		/// layout from an older one that has no version string and no registration flag.
		/// </summary>
		public static string LicVersionID = "Lic Version 2.0";

		/// <summary>
		/// The single shared fingerprint: filled from the licence by LoadLicData, overwritten by
		/// RetriveHDData, and persisted by SaveLicData.
		/// </summary>
		private static HDData CompHDData = new HDData();

		/// <summary>
		/// The same array is passed to ProtectedData.Protect and Unprotect; changing its contents
		/// makes previously saved licence blobs fail to decrypt.
		/// </summary>
		private static byte[] AdditionalEntropy = new byte[7]
		{
			0,
			0,
			0,
			0,
			0,
			0,
			0
		};

		/// <summary>
		/// Day count for which a reminder was last shown in this process, or -1 for none, so
		/// RecheckLicenceOnRuntime shows at most one reminder per day-count value.
		/// </summary>
		private static int ConfirmedTrialLeftDays = -1;

		/// <summary>
		/// Classification produced by CheckHDData from how many of the ten fingerprint fields still
		/// match.
		/// </summary>
		private enum HDCheckResult
		{
			Identical,
			MinorChanges,
			MajorChanges
		}

		public FavBusher()
		{
		}

		/// <summary>
		/// Startup check that returns true to let the application run and false when the user
		/// declines the hardware-change dialog or fails to activate after expiry.
		/// </summary>
		public static bool CheckAndConfirmLicence()
		{
			if (LookForLicData())
			{
				// LoadLicData returns true for an older layout, so the data is rewritten at once
				// in the current layout.
				if (LoadLicData())
				{
					SaveLicData();
				}
				if (Activated)
				{
					// The stored fingerprint is cloned first because RetriveHDData overwrites
					// CompHDData in place.
					HDData firstHDData = CompHDData.Clone();
					RetriveHDData();
					switch (CheckHDData(firstHDData))
					{
					// On accepting the dialog the copy starts a brand-new trial with a new GUID
					// and a new date, losing activation; declining stops the application.
					case HDCheckResult.MajorChanges:
					{
						HardwareChangedDlg hardwareChangedDlg = new HardwareChangedDlg();
						if (hardwareChangedDlg.ShowDialog() == DialogResult.OK)
						{
							InitLicData();
							RegisterInstalledCopy();
							SaveLicData();
							SystemData.AboutVersionString = "Version " + SystemData.Version + " Trial - 30 days left";
							return true;
						}
						return false;
					}
					// Saving here makes the newly read fingerprint the baseline, so small changes
					// accumulate one check at a time instead of being measured against the
					// original machine.
					case HDCheckResult.MinorChanges:
						SaveLicData();
						SystemData.AboutVersionString = "Version " + SystemData.Version + " Activated";
						return true;
					case HDCheckResult.Identical:
						SystemData.AboutVersionString = "Version " + SystemData.Version + " Activated";
						return true;
					}
				}
				else
				{
					// Registration is retried on every start until the server confirms it.
					if (!InstalledCopyRegistered)
					{
						RegisterInstalledCopy();
						SaveLicData();
					}
					TimeSpan _time = DateTime.Now - InstalltionDate;
					// For example, installed 10.5 days ago gives 30 - 10.5 + 1 = 20.5, and
					// Convert.ToInt32 rounds half to even, giving 20 days left.
					double _dDaysLeft = 30.0 - _time.TotalDays + 1.0;
					int _daysLeft = Convert.ToInt32(_dDaysLeft);
					SystemData.AboutVersionString = "Version " + SystemData.Version + " Trial " + _daysLeft + " days left";
					// Dialogs appear only in the last five days (1 to 5) or after expiry (0 or
					// less).
					if (_daysLeft <= 5)
					{
						if (_daysLeft > 0)
						{
							// Recorded so the runtime recheck does not repeat the reminder for the
							// same day count.
							ConfirmedTrialLeftDays = _daysLeft;
							RemindTrialDlg remindTrialDlg = new RemindTrialDlg(_daysLeft);
							if (remindTrialDlg.ShowDialog() == DialogResult.OK)
							{
								ActivationDlg activationDlg = new ActivationDlg();
								activationDlg.ShowDialog();
								// The trial is still running, so the start proceeds whatever the
								// activation dialog returns.
								return true;
							}
							return true;
						}
                                                // Expired: the application runs only if both the
                                                // expiry dialog and the activation dialog return OK.
                                                CompleteTrialDlg completeTrialDlg = new CompleteTrialDlg();
						if (completeTrialDlg.ShowDialog() == DialogResult.OK)
						{
							ActivationDlg activationDlg2 = new ActivationDlg();
							if (activationDlg2.ShowDialog() == DialogResult.OK)
							{
								return true;
							}
							return false;
						}
						return false;
					}
					return true;
				}
			}
			else
			{
				// No licence in the file or the registry, so this is treated as a first run and a
				// 30-day trial begins now.
				InitLicData();
				RegisterInstalledCopy();
				SaveLicData();
				SystemData.AboutVersionString = "Version " + SystemData.Version + " Trial - 30 days left";
				return true;
			}
			// Reached only if CheckHDData returns a value outside the three handled cases.
			return true;
		}

		/// <summary>
		/// Works on the static state left by CheckAndConfirmLicence and does not reload the file;
		/// with no load, InstalltionDate keeps its default and the trial reads as expired.
		/// </summary>
		public static bool RecheckLicenceOnRuntime()
		{
			if (Activated)
			{
				return true;
			}
			if (!InstalledCopyRegistered)
			{
				RegisterInstalledCopy();
				SaveLicData();
			}
			TimeSpan _time = DateTime.Now - InstalltionDate;
			double _dDaysLeft = 30.0 - _time.TotalDays + 1.0;
			int _daysLeft = Convert.ToInt32(_dDaysLeft);
			SystemData.AboutVersionString = "Version " + SystemData.Version + " Trial " + _daysLeft + " days left";
			if (_daysLeft <= 5)
			{
				if (_daysLeft > 0)
				{
					// Skips the reminder when the day count has not changed since the last one
					// shown.
					if (ConfirmedTrialLeftDays == _daysLeft)
					{
						return true;
					}
					ConfirmedTrialLeftDays = _daysLeft;
					RemindTrialDlg remindTrialDlg = new RemindTrialDlg(_daysLeft);
					if (remindTrialDlg.ShowDialog() == DialogResult.OK)
					{
						ActivationDlg activationDlg = new ActivationDlg();
						activationDlg.ShowDialog();
						return true;
					}
					return true;
				}
                                CompleteTrialDlg completeTrialDlg = new CompleteTrialDlg();
				if (completeTrialDlg.ShowDialog() == DialogResult.OK)
				{
					ActivationDlg activationDlg2 = new ActivationDlg();
					if (activationDlg2.ShowDialog() == DialogResult.OK)
					{
						return true;
					}
					return false;
				}
				return false;
			}
			return true;
		}

		public static bool IsTrial()
		{
			return !Activated;
		}

		/// <summary>
		/// Reports only whether the activation dialog closed with OK; it does not set Activated
		/// itself, which OnActivationSuccess does.
		/// </summary>
		public static bool Activate()
		{
			ActivationDlg activationDlg = new ActivationDlg();
			return activationDlg.ShowDialog() == DialogResult.OK;
		}

		/// <summary>
		/// Persists immediately, so both the licence file and the registry copy record the
		/// activation.
		/// </summary>
		public static void OnActivationSuccess()
		{
			Activated = true;
			SaveLicData();
		}

		/// <summary>
		/// Only refreshes the About text; it shows no dialogs, does no registration, and checks
		/// only the file, not the registry copy.
		/// </summary>
		public static void UpdateAboutForPlugin()
		{
			string _licFilePath = SystemData.ApplicationDataPath + "norvevo.lic";
			if (!File.Exists(_licFilePath))
			{
				SystemData.AboutVersionString = "Version " + SystemData.Version + " Trial 30 days left";
				return;
			}
			LoadLicData();
			if (Activated)
			{
				SystemData.AboutVersionString = "Version " + SystemData.Version + " Activated";
			}
			else
			{
				TimeSpan _time = DateTime.Now - InstalltionDate;
				double _dDaysLeft = 30.0 - _time.TotalDays + 1.0;
				int _daysLeft = Convert.ToInt32(_dDaysLeft);
				if (_daysLeft > 0)
				{
					SystemData.AboutVersionString = "Version " + SystemData.Version + " Trial " + _daysLeft + " days left";
				}
				else
				{
					SystemData.AboutVersionString = "Version " + SystemData.Version + " Trial period expired";
				}
			}
		}

		/// <summary>
		/// Returns true when licence data exists. If only the registry copy exists, it is written
		/// back to the file so that LoadLicData can read it.
		/// </summary>
		private static bool LookForLicData()
		{
			string _licFilePath = SystemData.ApplicationDataPath + "norvevo.lic";
			if (File.Exists(_licFilePath))
			{
				return true;
			}
			RegistryKey _key = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer", writable: true);
			if (_key == null)
			{
				return false;
			}
			// A value that exists but is not binary would make this cast throw.
			byte[] _value = (byte[])_key.GetValue("figyou");
			if (_value == null)
			{
				return false;
			}
			BinaryWriter writer = new BinaryWriter(File.Open(_licFilePath, FileMode.Create));
			writer.Write(_value);
			writer.Close();
			return true;
		}

		/// <summary>
		/// Starts a fresh trial in memory only; callers follow with RegisterInstalledCopy and
		/// SaveLicData to persist it.
		/// </summary>
		private static void InitLicData()
		{
			InstallationID = Guid.NewGuid();
			InstalltionDate = DateTime.Now;
			InstalledCopyRegistered = false;
			Activated = false;
			RetriveHDData();
		}

		/// <summary>
		/// Derives the OS label from the version number: major below 6 gives XP, 6.0 gives Vista,
		/// 6.1 gives Windows7, and anything else, such as 6.2 or 10, stays Unknown.
		/// </summary>
		private static void RegisterInstalledCopy()
		{
			string _osName = "Unknown";
			if (Environment.OSVersion.Version.Major < 6)
			{
				_osName = "XP";
			}
			if (Environment.OSVersion.Version.Major == 6)
			{
				if (Environment.OSVersion.Version.Minor == 0)
				{
					_osName = "Vista";
				}
				if (Environment.OSVersion.Version.Minor == 1)
				{
					_osName = "Windows7";
				}
			}
			HttpWebRequest _req = WebRequest.Create("http://www.licensing-host.example/NorvevoConfirmInstall.aspx?guid=" + InstallationID.ToString() + "&os=" + _osName) as HttpWebRequest;
			// Timeout is 5000 milliseconds, so a start with no network waits at most about that
			// long here.
			_req.Timeout = 5000;
			_req.UseDefaultCredentials = true;
			_req.UserAgent = "UserAgent:  Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.1; GTB5; .NET CLR 1.1.4322; .NET CLR 2.0.50727; .NET CLR 3.0.04506.648; .NET CLR 3.5.21022)";
			_req.Accept = "image/gif, image/x-xbitmap, image/jpeg, image/pjpeg, application/x-shockwave-flash, application/vnd.ms-excel, application/vnd.ms-powerpoint, application/msword, application/x-ms-application, application/x-ms-xbap, application/vnd.ms-xpsdocument, application/xaml+xml, */*";
			_req.Headers.Add("Accept-Language", System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
			string _serverRespond = "";
			// Any network or read failure is swallowed, leaving _serverRespond empty so
			// InstalledCopyRegistered is left unchanged.
			try
			{
				WebResponse _resp = _req.GetResponse();
				Stream _input = _resp.GetResponseStream();
				byte[] _inputbyte = null;
				// With a known length the buffer is sized to it; otherwise a single Read of up to
				// 4096 bytes is taken.
				if (_resp.ContentLength > 0)
				{
					_inputbyte = new byte[_resp.ContentLength];
					_input.Read(_inputbyte, 0, (int)_resp.ContentLength);
					_serverRespond = new string(Encoding.ASCII.GetChars(_inputbyte, 0, (int)_resp.ContentLength));
				}
				else
				{
					_inputbyte = new byte[4096];
					int _retByteCount = _input.Read(_inputbyte, 0, 4096);
					_serverRespond = new string(Encoding.ASCII.GetChars(_inputbyte, 0, _retByteCount));
				}
				_input.Close();
				_resp.Close();
			}
			catch (Exception)
			{
			}
			if (_serverRespond.Length != 0 && _serverRespond.IndexOf("<div id=\"result\">ok") != -1)
			{
				InstalledCopyRegistered = true;
			}
		}

		/// <summary>
		/// Decrypts with DataProtectionScope.CurrentUser, so only the same Windows user can read
		/// the blob. Returns true when the version header is absent.
		/// </summary>
		private static bool LoadLicData()
		{
			bool needUpgrade = false;
			string _licFilePath = SystemData.ApplicationDataPath + "norvevo.lic";
			BinaryReader reader = new BinaryReader(File.Open(_licFilePath, FileMode.Open));
			byte[] _protectedData = reader.ReadBytes((int)reader.BaseStream.Length);
			reader.Close();
			byte[] _entroy = ProtectedData.Unprotect(_protectedData, AdditionalEntropy, DataProtectionScope.CurrentUser);
			MemoryStream _stream = new MemoryStream(_entroy);
			BinaryReader _reader = new BinaryReader(_stream);
			string _licVersionRead = _reader.ReadString();
			if (!(_licVersionRead == LicVersionID))
			{
				// Older layout: rewinds so the first string is re-read as the GUID, and
				// InstalledCopyRegistered keeps its current in-memory value.
				_reader.BaseStream.Seek(0L, SeekOrigin.Begin);
				needUpgrade = true;
			}
			else
			{
				InstalledCopyRegistered = _reader.ReadBoolean();
			}
			InstallationID = new Guid(_reader.ReadString());
			InstalltionDate = new DateTime(_reader.ReadInt32(), _reader.ReadInt32(), _reader.ReadInt32());
			Activated = _reader.ReadBoolean();
			// The read order must match SaveLicData's write order exactly; it differs from the
			// declaration order in HDData.
			CompHDData.BIOSSerial = _reader.ReadString();
			CompHDData.CPUName = _reader.ReadString();
			CompHDData.CPUSpeed = _reader.ReadString();
			CompHDData.CPUVersion = _reader.ReadString();
			CompHDData.HardDriveSerial = _reader.ReadString();
			CompHDData.MACAddress = _reader.ReadString();
			CompHDData.MotherboadVersion = _reader.ReadString();
			CompHDData.SoundCard = _reader.ReadString();
			CompHDData.VideoCard = _reader.ReadString();
			CompHDData.WindowsID = _reader.ReadString();
			_reader.Close();
			return needUpgrade;
		}

		private static void SaveLicData()
		{
			MemoryStream _stream = new MemoryStream();
			BinaryWriter _writer = new BinaryWriter(_stream);
			_writer.Write(LicVersionID);
			_writer.Write(InstalledCopyRegistered);
			_writer.Write(InstallationID.ToString());
			_writer.Write(InstalltionDate.Year);
			_writer.Write(InstalltionDate.Month);
			_writer.Write(InstalltionDate.Day);
			_writer.Write(Activated);
			_writer.Write(CompHDData.BIOSSerial);
			_writer.Write(CompHDData.CPUName);
			_writer.Write(CompHDData.CPUSpeed);
			_writer.Write(CompHDData.CPUVersion);
			_writer.Write(CompHDData.HardDriveSerial);
			_writer.Write(CompHDData.MACAddress);
			_writer.Write(CompHDData.MotherboadVersion);
			_writer.Write(CompHDData.SoundCard);
			_writer.Write(CompHDData.VideoCard);
			_writer.Write(CompHDData.WindowsID);
			_writer.Close();
			// GetBuffer returns the whole internal buffer, which can include unused capacity
			// beyond the written bytes; LoadLicData stops after the last field, so the extra bytes
			// are never read.
			byte[] _byteToEncode = _stream.GetBuffer();
			byte[] _encodedData = ProtectedData.Protect(_byteToEncode, AdditionalEntropy, DataProtectionScope.CurrentUser);
			_stream.Close();
			string _licFilePath = SystemData.ApplicationDataPath + "norvevo.lic";
			BinaryWriter writer = new BinaryWriter(File.Open(_licFilePath, FileMode.Create));
			writer.Write(_encodedData);
			writer.Close();
			// Mirrors the protected blob into the registry so LookForLicData can recreate the file
			// if it is deleted.
			Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer", writable: true).SetValue("figyou", _encodedData, RegistryValueKind.Binary);
		}

		/// <summary>
		/// Each property is first set to "undefined" and then read from the first WMI instance. An
		/// exception, including ToString on a missing property, leaves the default, though in the
		/// CPU block earlier fields may already be set.
		/// </summary>
		private static void RetriveHDData()
		{
			CompHDData.HardDriveSerial = "undefined";
			try
			{
				// Reads the volume serial of the C: logical disk, not the physical drive.
				ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"C:\"");
				disk.Get();
				CompHDData.HardDriveSerial = disk["VolumeSerialNumber"].ToString();
			}
			catch (Exception)
			{
			}
			CompHDData.MACAddress = "undefined";
			try
			{
				ManagementClass ManagementClass1 = new ManagementClass("Win32_NetworkAdapterConfiguration");
				ManagementObjectCollection ManagementObjectCollection1 = ManagementClass1.GetInstances();
				foreach (ManagementObject ManagementObject_ in ManagementObjectCollection1)
				{
					// Takes the first adapter configuration enumerated, whether or not it has a
					// MAC; a null MacAddress throws on ToString and leaves "undefined".
					CompHDData.MACAddress = ManagementObject_["MacAddress"].ToString();
					break;
				}
			}
			catch (Exception)
			{
			}
			CompHDData.WindowsID = "undefined";
			try
			{
				ManagementClass ManagementClass1 = new ManagementClass("Win32_OperatingSystem");
				ManagementClass1.Get();
				ManagementObjectCollection ManagementObjectCollection1 = ManagementClass1.GetInstances();
				foreach (ManagementObject ManagementObject_ in ManagementObjectCollection1)
				{
					CompHDData.WindowsID = ManagementObject_["SerialNumber"].ToString();
					break;
				}
			}
			catch (Exception)
			{
			}
			CompHDData.BIOSSerial = "undefined";
			try
			{
				ManagementClass ManagementClass1 = new ManagementClass("Win32_BIOS");
				ManagementClass1.Get();
				ManagementObjectCollection ManagementObjectCollection1 = ManagementClass1.GetInstances();
				foreach (ManagementObject ManagementObject_ in ManagementObjectCollection1)
				{
					CompHDData.BIOSSerial = ManagementObject_["SerialNumber"].ToString();
					break;
				}
			}
			catch (Exception)
			{
			}
			CompHDData.CPUName = "undefined";
			CompHDData.CPUVersion = "undefined";
			CompHDData.CPUSpeed = "undefined";
			try
			{
				ManagementClass ManagementClass1 = new ManagementClass("Win32_Processor");
				ManagementClass1.Get();
				ManagementObjectCollection ManagementObjectCollection1 = ManagementClass1.GetInstances();
				foreach (ManagementObject ManagementObject_ in ManagementObjectCollection1)
				{
					CompHDData.CPUName = ManagementObject_["Name"].ToString();
					CompHDData.CPUVersion = ManagementObject_["Version"].ToString();
					CompHDData.CPUSpeed = ManagementObject_["CurrentClockSpeed"].ToString();
					break;
				}
			}
			catch (Exception)
			{
			}
			CompHDData.VideoCard = "undefined";
			try
			{
				ManagementClass ManagementClass1 = new ManagementClass("Win32_VideoController");
				ManagementClass1.Get();
				ManagementObjectCollection ManagementObjectCollection1 = ManagementClass1.GetInstances();
				foreach (ManagementObject ManagementObject_ in ManagementObjectCollection1)
				{
					CompHDData.VideoCard = ManagementObject_["VideoProcessor"].ToString();
					break;
				}
			}
			catch (Exception)
			{
			}
			CompHDData.SoundCard = "undefined";
			try
			{
				ManagementClass ManagementClass1 = new ManagementClass("Win32_SoundDevice");
				ManagementClass1.Get();
				ManagementObjectCollection ManagementObjectCollection1 = ManagementClass1.GetInstances();
				foreach (ManagementObject ManagementObject_ in ManagementObjectCollection1)
				{
					CompHDData.SoundCard = ManagementObject_["ProductName"].ToString();
					break;
				}
			}
			catch (Exception)
			{
			}
			CompHDData.MotherboadVersion = "undefined";
			try
			{
				ManagementClass ManagementClass1 = new ManagementClass("Win32_BaseBoard");
				ManagementClass1.Get();
				ManagementObjectCollection ManagementObjectCollection1 = ManagementClass1.GetInstances();
				foreach (ManagementObject ManagementObject_ in ManagementObjectCollection1)
				{
					CompHDData.MotherboadVersion = ManagementObject_["Version"].ToString();
					break;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Counts matching fields out of ten: 10 gives Identical, 5 to 9 gives MinorChanges, and 0
		/// to 4 gives MajorChanges. For example, a new video and sound card leave 8 matches, which
		/// is minor. A field that is "undefined" on both sides counts as a match.
		/// </summary>
		private static HDCheckResult CheckHDData(HDData OrgHDData)
		{
			int sameCount = 0;
			if (CompHDData.HardDriveSerial == OrgHDData.HardDriveSerial)
			{
				sameCount++;
			}
			if (CompHDData.MACAddress == OrgHDData.MACAddress)
			{
				sameCount++;
			}
			if (CompHDData.WindowsID == OrgHDData.WindowsID)
			{
				sameCount++;
			}
			if (CompHDData.BIOSSerial == OrgHDData.BIOSSerial)
			{
				sameCount++;
			}
			if (CompHDData.CPUName == OrgHDData.CPUName)
			{
				sameCount++;
			}
			if (CompHDData.CPUVersion == OrgHDData.CPUVersion)
			{
				sameCount++;
			}
			if (CompHDData.CPUSpeed == OrgHDData.CPUSpeed)
			{
				sameCount++;
			}
			if (CompHDData.VideoCard == OrgHDData.VideoCard)
			{
				sameCount++;
			}
			if (CompHDData.SoundCard == OrgHDData.SoundCard)
			{
				sameCount++;
			}
			if (CompHDData.MotherboadVersion == OrgHDData.MotherboadVersion)
			{
				sameCount++;
			}
			if (sameCount == 10)
			{
				return HDCheckResult.Identical;
			}
			if (sameCount > 4)
			{
				return HDCheckResult.MinorChanges;
			}
			return HDCheckResult.MajorChanges;
		}
	}
}
