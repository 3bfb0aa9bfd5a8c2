using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using FavCommonData;
using FavNativeCallsHelper;
using FavUIControl;

namespace NorvevoIEBar
{
/// <summary>
/// The explorer bar the toolbar opens: the favorites panel inside the browser. Pages open in the
/// browser it sits in, and the toolbar's buttons reach it as registered window messages. The
/// GUID is the CLSID the toolbar shows the bar by; the window text is what it finds it by.
/// </summary>
[ComVisible(true), Guid("CE8B48CC-BFDC-4e2a-8A06-2E53F2D83407"),
ClassInterface(ClassInterfaceType.None)]
public class NorvevoIEBar : UserControl,
IObjectWithSite, IDockingWindow, IOleWindow, IInputObject, IDeskBand, IInIEOpener
{
	private const string BarSubKeyFormat = @"CLSID\{0}";
	// CATID_InfoBand: a vertical explorer bar
	private const string InfoBandCategory = "{00021493-0000-0000-C000-000000000046}";

	protected IInputObjectSite BandObjectSite;
	public SHDocVw.WebBrowser Explorer;

	private FavUiCtrl FavoritesPanel = new FavUiCtrl();

	private int FavoritesBarMessage;
	private int AlertsBarMessage;
	private int AutowatchThisPageMessage;

	public NorvevoIEBar()
	{
		FavoritesPanel.Dock = DockStyle.Fill;
		Controls.Add(FavoritesPanel);
		Name = "NorvevoIEBar";
		Size = new Size(316, 672);
		Text = "WhatsnewerBar";

		// The same strings as the toolbar registers, so both get the same message numbers.
		FavoritesBarMessage = (int)NativeCallsHelper.RegisterWindowMessage("Whatsnewer#FavoritesBarMessage");
		AlertsBarMessage = (int)NativeCallsHelper.RegisterWindowMessage("Whatsnewer#AlertsBarMessage");
		AutowatchThisPageMessage = (int)NativeCallsHelper.RegisterWindowMessage("Whatsnewer#AutowatchThisPageMessage");
	}

	protected override void WndProc(ref Message m)
	{
		if (m.Msg == FavoritesBarMessage)
			FavoritesPanel.OnFavoritesView(this, EventArgs.Empty);
		else if (m.Msg == AlertsBarMessage)
			FavoritesPanel.OnAlerts(this, EventArgs.Empty);
		else if (m.Msg == AutowatchThisPageMessage)
			FavoritesPanel.AutowatchThisPage(Explorer.LocationName, Explorer.LocationURL);
		else
			base.WndProc(ref m);
	}

	// IInIEOpener: pages open in the browser the bar sits in
	public void RunInNewTab(string Address)
	{
		Navigate(Address, (int)SHDocVw.BrowserNavConstants.navOpenInNewTab);
	}

	public void RunInCurrentTab(string Address)
	{
		Navigate(Address, 0);
	}

	private void Navigate(string Address, int Flags)
	{
		object URL = Address;
		object NavigationFlags = Flags;
		object Empty = null;
		Explorer.Navigate2(ref URL, ref NavigationFlags, ref Empty, ref Empty, ref Empty);
	}

	// IObjectWithSite
	public int SetSite(object pUnkSite)
	{
		BandObjectSite = pUnkSite as IInputObjectSite;
		Explorer = (pUnkSite == null) ? null : BrowserServices.GetBrowser(pUnkSite) as SHDocVw.WebBrowser;
		return 0;
	}

	public int GetSite(ref Guid guid, out IntPtr ppvSite)
	{
		IntPtr pUnk = Marshal.GetIUnknownForObject(Explorer);
		int i = Marshal.QueryInterface(pUnk, ref guid, out ppvSite);
		Marshal.Release(pUnk);
		return i;
	}

	// IOleWindow
	public void GetWindow(out IntPtr phwnd)
	{
		phwnd = Handle;
	}

	public void ContextSensitiveHelp(bool fEnterMode)
	{
	}

	// IDockingWindow
	public void ShowDW(bool fShow)
	{
		Visible = fShow;
	}

	public void CloseDW(uint dwReserved)
	{
		Dispose(true);
	}

	public void ResizeBorderDW(IntPtr prcBorder, object site, bool fReserved)
	{
	}

	// IInputObject
	public void UIActivateIO(int fActivate, ref MSG msg)
	{
		if (fActivate != 0)
			FavoritesPanel.Focus();
	}

	public int HasFocusIO()
	{
		return ContainsFocus ? 0 : 1;
	}

	public int TranslateAcceleratorIO(ref MSG msg)
	{
		return 1;
	}

	// IDeskBand: any height, at least the panel's toolbar wide
	public void GetBandInfo(uint dwBandID, uint dwViewMode, ref DESKBANDINFO dbi)
	{
		dbi.wszTitle = SystemData.ProgramTitle;
		dbi.ptActual.X = Size.Width;
		dbi.ptActual.Y = Size.Height;
		dbi.ptMaxSize.X = -1;
		dbi.ptMaxSize.Y = -1;
		dbi.ptMinSize.X = 200;
		dbi.ptMinSize.Y = 100;
		dbi.ptIntegral.X = 1;
		dbi.ptIntegral.Y = 1;
		// A normal band (DBIMF_NORMAL): neither fixed nor undeletable.
		dbi.dwModeFlags = 0;
	}

	// Registers the class as a vertical explorer bar
	[ComRegisterFunction]
	public static void Register(Type type)
	{
		string guidString = type.GUID.ToString("B").ToUpper();
		RegistryKey clsidSubkey = Registry.ClassesRoot.CreateSubKey(String.Format(BarSubKeyFormat, guidString));
		clsidSubkey.SetValue(null, "WhatsNewer Bar");
		clsidSubkey.SetValue("MenuText", "WhatsNewer Bar");
		clsidSubkey.SetValue("HelpText", "WhatsNewer Favorites Bar");
		clsidSubkey.CreateSubKey("Implemented Categories").CreateSubKey(InfoBandCategory);
	}

	[ComUnregisterFunction]
	public static void Unregister(Type type)
	{
		string guidString = type.GUID.ToString("B").ToUpper();
		Registry.ClassesRoot.CreateSubKey("CLSID").DeleteSubKeyTree(guidString, false);
	}
}
}
