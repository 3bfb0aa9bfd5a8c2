/*
 * Implements an Internet Explorer toolbar band through the COM band interfaces. Its buttons do one
 * of three things: post a registered window message to a separate browser bar window titled
 * WhatsnewerBar, click an element with a fixed id in the current HTML page, or open help and About
 * windows. The browser calls SetSite first, which stores the input site and the WebBrowser object
 * that the page and bar handlers use later. GetBandInfo, ShowDW and the focus methods then size
 * the band, show or hide it, and move keyboard focus. To reach the bar, RunIEBar chooses an IE7 or
 * IE8 window search by the installed version; if the search fails, it opens the bar with
 * ShowBrowserBar and searches once more. Register and Unregister add and remove the registry
 * entries that list the class as a deskband and as an IE toolbar.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Security.Permissions;
using FavNativeCallsHelper;
using FavCommonData;
using mshtml;

namespace NorvevoDeskband
{
/// <summary>
/// ClassInterfaceType.None means COM clients reach the band only through the interfaces listed
/// below. This Guid is the CLSID that Register writes under HKEY_CLASSES_ROOT.
/// </summary>
[ComVisible(true), Guid("F286A58F-CB2A-4938-BFDD-3DCB238737A4"),
ClassInterface(ClassInterfaceType.None)]
public class NorvevoBand : System.Windows.Forms.UserControl,
IObjectWithSite, IDockingWindow, IOleWindow, IInputObject, IDeskBand
{

	// Registry key format for the class ID
	private const string DeskbandSubKeyFormat = @"CLSID\{0}";
			
	protected IInputObjectSite BandObjectSite;
	/// <summary>
	/// Stays null until SetSite receives a non-null site that yields a WebBrowser. The page and bar
	/// handlers use it without checking, so they assume the band is sited.
	/// </summary>
	public SHDocVw.WebBrowser Explorer;

	// Enum definitions
	public enum SummaryType { Predefined_AllPages = 0, Custom = 1 }		

	/// <summary>
	/// RegisterWindowMessage returns the same id in every process of the session for the same
	/// string, so the bar window can recognise these message numbers.
	/// </summary>
	private int FavoritesBarMessage;
	private int AlertsBarMessage;
	private int AutowatchThisPageMessage;

/// <summary>
/// OnHowToFilter passes caller 0 (no owner window) and command 0, which is HH_DISPLAY_TOPIC in the
/// HTML Help API.
/// </summary>
[DllImport("hhctrl.ocx", EntryPoint="HtmlHelpW", CharSet=CharSet.Unicode)]
protected static extern int HtmlHelp(int caller, string file,
                                    uint command, uint data);

	// UserControl overrides
	public NorvevoBand()
	{
	
		// Must run before InitializeComponent creates the controls, so that the tool strip is
		// built with visual styles on.
		Application.EnableVisualStyles();
		InitializeComponent();

            FavoritesBarMessage = (int)NativeCallsHelper.RegisterWindowMessage("Whatsnewer#FavoritesBarMessage");
            AlertsBarMessage = (int)NativeCallsHelper.RegisterWindowMessage("Whatsnewer#AlertsBarMessage");
            AutowatchThisPageMessage = (int)NativeCallsHelper.RegisterWindowMessage("Whatsnewer#AutowatchThisPageMessage");
	}

	// Required by IObjectWithSite
	// The browser hands in the band's site when it loads the band, and null when it unloads it.
	public int SetSite(object pUnkSite)
	{
		// The 'as' cast yields null if the site does not implement IInputObjectSite, rather than
		// throwing.
		BandObjectSite = pUnkSite as IInputObjectSite;
		// Clearing Explorer when the site is null drops the browser reference on unload.
		Explorer = (pUnkSite == null) ? null : BrowserServices.GetBrowser(pUnkSite) as SHDocVw.WebBrowser;
		return 0;
	}

	/// <summary>
	/// Answers from Explorer, not from the stored site. The HRESULT from QueryInterface is passed
	/// back unchanged.
	/// </summary>
	public int GetSite(ref Guid guid, out IntPtr ppvSite)
	{
		// Query the browser for the requested interface
		IntPtr pUnk = Marshal.GetIUnknownForObject(Explorer);
		int i = Marshal.QueryInterface(pUnk, ref guid, out ppvSite);
		// Balances the reference taken by GetIUnknownForObject; ppvSite keeps its own reference
		// from QueryInterface.
		Marshal.Release(pUnk);

		return i;
	}

	// Required by IOleWindow
	public void GetWindow(out IntPtr phwnd)
	{
		// Reading Handle creates the window if it does not exist yet.
		phwnd = Handle;
	}
	public void ContextSensitiveHelp(bool fEnterMode)
	{
	}

	// Required by IDockingWindow
	public void ShowDW(bool fShow)
	{
		if (fShow)
			Show();
		else
			Hide();
	}
	public void CloseDW(uint dwReserved)
	{
		// The band is disposed here, so it cannot be shown again after the host closes it.
		Dispose(true);
	}
	public void ResizeBorderDW(IntPtr prcBorder, object site, bool fReserved)
	{
		// Not used by any instantiation of a DeskBand,
		// IDockingWindow interface definition
	}

	// Required by IInputObject
	public void UIActivateIO(int fActivate, ref MSG msg)
	{
		if (fActivate != 0)
		{
			// Select the next Control
			Control nextControl = GetNextControl(this, true);
			// The check is an exact match, so Ctrl+Shift does not count as Shift here. With Shift
			// held, the search steps one control back in tab order instead.
			if (ModifierKeys == Keys.Shift)
				nextControl = GetNextControl(nextControl, false);
			if (nextControl != null)
				nextControl.Select();

			// Focus on DeskBand content		
			Focus();
		}
	}

	public int HasFocusIO()
	{
		// Returns S_OK (0) when focus is anywhere inside the band and S_FALSE (1) otherwise.
		return ContainsFocus ? 0 : 1;
	}

	public int TranslateAcceleratorIO(ref MSG msg)
	{
		// Tab and F6 navigation
		if (msg.message == (uint)WM.KEYDOWN)
		{
			if ( (msg.wParam == (uint)Keys.Tab) || 
				(msg.wParam == (uint)Keys.F6) )
			{
				// Select next control
                    int Count = 1;
                    // Count is only a direction flag: 1 means forward, 0 (with Shift) means
                    // backward.
                    if (ModifierKeys == Keys.Shift)
                        Count = 0;
				// The final argument turns wrapping off. Tab on the last control therefore finds
				// nothing, and the key is returned unhandled so the browser can move focus out of
				// the band.
				if (SelectNextControl(ActiveControl, Count != 0, true, true, false))
					return 0; // Message processed
			}
		}

		return 1; // Message not processed		
	}

	// Required by IDeskBand
	// Information about the control
	public void GetBandInfo(uint dwBandID, uint dwViewMode, ref DESKBANDINFO dbi)
	{
		if(Explorer != null)
		{
			// FullName is the path of the host executable; only its file name is compared, in
			// lower case.
			string fileName = Path.GetFileName(Explorer.FullName);
			if(fileName.ToLower() != "iexplore.exe")
			{
				// Outside iexplore.exe, for example in the Windows shell, all three sizes collapse
				// to 0 so the band takes no space.
				Size = new System.Drawing.Size(0,0);
				MaximumSize = new System.Drawing.Size(0,0);
				MinimumSize = new System.Drawing.Size(0,0);
			}
		}

		dbi.wszTitle = "";
		// With the designer values, 164 x 23 is reported as the actual, minimum and maximum size,
		// so the band keeps a fixed size.
		dbi.ptActual.X = Size.Width;
		dbi.ptActual.Y = Size.Height;
		dbi.ptMaxSize.X = MaximumSize.Width;
		dbi.ptMaxSize.Y = MaximumSize.Height;
		dbi.ptMinSize.X = MinimumSize.Width;
		dbi.ptMinSize.Y = MinimumSize.Height;
		dbi.ptIntegral.X = -1;
		dbi.ptIntegral.Y = -1;
		// A normal band (DBIMF_NORMAL): neither fixed nor undeletable.
		dbi.dwModeFlags = 0;
	}

	// COM Registration functions
	// Registers the class as a deskband and as an Internet Explorer toolbar
	[ComRegisterFunction]
	public static void Register(Type type)
	{
		// Obtain the string form of the class ID
		string guidString = type.GUID.ToString("B").ToUpper();

		// Define the key for this class under HKEY_CLASSES_ROOT\CLSID\{GUID}\
		RegistryKey clsidSubkey =
			Registry.ClassesRoot.CreateSubKey(String.Format(DeskbandSubKeyFormat, guidString));
		// For this class the key is CLSID\{F286A58F-CB2A-4938-BFDD-3DCB238737A4}, braced and upper
		// case from the "B" format. Unregister must build the same string to find it.
		clsidSubkey.SetValue(null, "WhatsNewerDeskband");
		clsidSubkey.SetValue("MenuText", "WhatsNewer Toolbar");
		clsidSubkey.SetValue("HelpText", "WhatsNewer Deskband");
		// Catgorize as deskband in 'Implemented Categories'
		// Mark as CATID_DeskBand / {00021494-0000-0000-C000-000000000046}
		RegistryKey implementedCategories = clsidSubkey.CreateSubKey("Implemented Categories");
		implementedCategories.CreateSubKey("{00021494-0000-0000-C000-000000000046}");

		// Register with IE toolbars
		Registry.LocalMachine.CreateSubKey("Software\\Microsoft\\Internet Explorer\\Toolbar\\")
			.SetValue(guidString, "WhatsNewerDeskband");

		// Clear the component category cache on systems before Windows Vista
		if (Environment.OSVersion.Version.Major < 6)
		{
			string subkey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Discardable\"
				+ @"PostSetup\Component Categories\{00021494-0000-0000-C000-000000000046}";
			// The false argument makes a missing Enum key a no-op instead of an exception.
			Registry.CurrentUser.CreateSubKey(subkey).DeleteSubKey("Enum", false);
		}
	}

	// To be run when uninstalling the plug-in
	[ComUnregisterFunction]
	public static void Unregister(Type type)
	{
		// Obtain the string form of the class ID, as Register wrote it
		string guidString = type.GUID.ToString("B").ToUpper();
		// Remove <HKLM>/../Toolbar/<guid>
		Registry.LocalMachine.CreateSubKey(
				"Software\\Microsoft\\Internet Explorer\\Toolbar\\").DeleteValue(guidString);

		// Remove the class ID key
		Registry.ClassesRoot.CreateSubKey("CLSID").DeleteSubKeyTree(guidString);
	}

	private void OnLoad(object sender, EventArgs e)
	{
        // Runs once, when the control raises Load.
        FavBush.FavBusher.UpdateAboutForPlugin();
	}

	/// <summary>
	/// The three bar buttons differ only in which registered message they hand to RunIEBar.
	/// </summary>
	private void OnFavoritesBar(object sender, EventArgs e)
	{
		RunIEBar(FavoritesBarMessage);
	}

	private void OnAutowatchThisPage(object sender, EventArgs e)
	{
		RunIEBar(AutowatchThisPageMessage);
	}

	private void OnAlerts(object sender, EventArgs e)
	{
		RunIEBar(AlertsBarMessage);
	}

	private void OnLocateNews(object sender, EventArgs e)
	{
		// Page commands are relayed by clicking an element with a known id in the current page. If
		// the page is not HTML or has no such element, nothing happens.
		IHTMLDocument3 doc3 = Explorer.Document as IHTMLDocument3;
		if (doc3 == null)
			return;
		IHTMLElement element = doc3.getElementById("NorvevoBHOCommand_LocateNews");
		if (element != null)
		{
			element.click();
		}
	}

	private void OnFiltering(object sender, EventArgs e)
	{
		// Same relay as OnLocateNews, but for a different element id.
		IHTMLDocument3 doc3 = Explorer.Document as IHTMLDocument3;
		if (doc3 == null)
			return;
		IHTMLElement element = doc3.getElementById("NorvevoDeskbandInterfaceElement");
		if (element != null)
		{
			element.click();
		}
	}

	/// <summary>
	/// In HTML Help, "::/" addresses a topic inside the compiled help file and "&gt;ContextWindow"
	/// names the window type to show it in.
	/// </summary>
	private void OnHowToFilter(object sender, EventArgs e)
	{
        // Check for context sensitive help source
        string HelpSubPath = "::/FilteringConcept.htm>ContextWindow";
        // Open Html help
        HtmlHelp(0, FavCommonData.SystemData.HelpPath + HelpSubPath, 0, 0);
	}

	private void OnShowFilters(object sender, EventArgs e)
	{
		IHTMLDocument3 doc3 = Explorer.Document as IHTMLDocument3;
		if (doc3 == null)
			return;
		IHTMLElement element = doc3.getElementById("NorvevoBHOCommand_ShowFilters");
		if (element != null)
		{
			element.click();
		}
	}

	private void OnHideFilters(object sender, EventArgs e)
	{
		IHTMLDocument3 doc3 = Explorer.Document as IHTMLDocument3;
		if (doc3 == null)
			return;
		IHTMLElement element = doc3.getElementById("NorvevoBHOCommand_HideFilters");
		if (element != null)
		{
			element.click();
		}
	}

	private void OnClearFilters(object sender, EventArgs e)
	{
		IHTMLDocument3 doc3 = Explorer.Document as IHTMLDocument3;
		if (doc3 == null)
			return;
		IHTMLElement element = doc3.getElementById("NorvevoBHOCommand_ClearFilters");
		if (element != null)
		{
			element.click();
		}
	}

	private void OnHelpContent(object sender, EventArgs e)
	{
		// The help file path becomes a file URL; the Help Index item does the same but opens the
		// index.
		string strUrl = "file:///" + FavCommonData.SystemData.HelpPath;
		Help.ShowHelp(this, strUrl, HelpNavigator.TableOfContents);		
	}

	private void OnHelpIndex(object sender, EventArgs e)
	{
		string strUrl = "file:///" + FavCommonData.SystemData.HelpPath;
		Help.ShowHelp(this, strUrl, HelpNavigator.Index);
	}

	private void OnAbout(object sender, EventArgs e)
	{
		AboutDlg dlg = new AboutDlg();
		Rectangle thisWndRect = this.RectangleToScreen(this.ClientRectangle);
		// The dialog is placed relative to the band's screen rectangle. For example, with the
		// band's right edge at 1200 and its top at 50, the dialog goes to (810, 122).
		dlg.Location = new Point(thisWndRect.Right - 390, thisWndRect.Top + 72);
		// Show About box
		dlg.ShowDialog();
		// ShowDialog does not dispose the form when it closes, so it is disposed here.
		dlg.Dispose();
	}

	private void OnHelpButton(object sender, EventArgs e)
	{
		// The Help split button's main part opens About, the same as the menu item.
		OnAbout(sender, e);
	}


	/// <summary>
	/// If the first search fails, the bar is opened with its identifier string and a null size,
	/// then searched for again. RunIEBar ends after that second search whatever it returns.
	/// </summary>
	private void RunIEBar(int Message)
	{
		if (RunExistingIEBar(Message) == false)
		{
			// Trigger show WhatsNewer bar if not open already
			string ObjectGUID = "{CE8B48CC-BFDC-4e2a-8A06-2E53F2D83407}";
			object ObjectIndex = ObjectGUID;
			object Show = true;
			object Size = null;
			Explorer.ShowBrowserBar(ref ObjectIndex, ref Show, ref Size);

			// And search again
			RunExistingIEBar(Message);
		}
	}

	private bool RunExistingIEBar(int Message)
	{
		// Only major versions 7 and 8 have a search. Any other version returns false, so RunIEBar
		// just opens the bar, and the repeat search also returns false.
		switch (GetIEVersion())
		{
			case 7:
				return RunExistingIE7Bar(Message);

			case 8:
				return RunExistingIE8Bar(Message);
	
			default:
				return false;
		}
	}

	/// <summary>
	/// Walks the TabWindowClass children of the top-level window. Under the first visible tab that
	/// has the chain BaseBar, then ReBarWindow32, then a window titled WhatsnewerBar, it posts the
	/// message, showing the bar first if it is hidden.
	/// </summary>
	private bool RunExistingIE7Bar(int Message)
	{
		// GA_ROOT gives the top-level browser window that the tab windows hang under.
		uint AncestorClass = NativeCallsHelper.GA_ROOT;
		IntPtr hwnd;
		IntPtr tid = IntPtr.Zero;
		IntPtr hchild;
		bool BarFound = false;
		bool WindowVisible;

		hchild = NativeCallsHelper.GetAncestor(Handle, AncestorClass);

		do
		{
			// Passing the previous tid as the child-after argument continues the enumeration. The
			// loop ends on a hit or when no further tab exists (tid becomes zero).
			tid = NativeCallsHelper.FindWindowEx(hchild, tid, "TabWindowClass", null);
			if ((tid != IntPtr.Zero) && IsWindowVisible(tid))
			{
				// Found tab
				hwnd = NativeCallsHelper.FindWindowEx(tid, IntPtr.Zero, "BaseBar", null);
				if (hwnd != IntPtr.Zero)
				{
					// Found BaseBar.
					hwnd = NativeCallsHelper.FindWindowEx(hwnd, IntPtr.Zero, "ReBarWindow32", null);
					if (hwnd != IntPtr.Zero)
					{
						// Found ReBarWindow32.
						hwnd = NativeCallsHelper.FindWindowEx(hwnd, IntPtr.Zero, null, "WhatsnewerBar");
						if (hwnd != IntPtr.Zero)
						{
							// Found WhatsnewerBar.
							WindowVisible = IsWindowVisible(hwnd);
							if (!WindowVisible)
							{
								// Trigger show WhatsNewer bar once again to make it visible
								string ObjectGUID = "{CE8B48CC-BFDC-4e2a-8A06-2E53F2D83407}";
								object ObjectIndex = ObjectGUID;
								object Show = true;
								object Size = null;
								Explorer.ShowBrowserBar ( ref ObjectIndex, ref Show, ref Size );
							}

							// PostMessage queues the message and returns without waiting for the
							// bar to handle it.
							NativeCallsHelper.PostMessage(hwnd, (uint)Message, IntPtr.Zero, IntPtr.Zero);
							BarFound = true;
						}
					}
				}
			}
			
		} while ((BarFound == false) && (tid != IntPtr.Zero));

		return BarFound;
	}

	/// <summary>
	/// Same walk as the IE7 search, with one extra "Frame Tab" level above each TabWindowClass.
	/// Only the first child of each class is followed at every level.
	/// </summary>
	private bool RunExistingIE8Bar(int Message)
	{
		uint AncestorClass = NativeCallsHelper.GA_ROOT;
		IntPtr frame = IntPtr.Zero;
		IntPtr hchild;
		bool BarFound = false;

		hchild = NativeCallsHelper.GetAncestor(Handle, AncestorClass);

		do
		{
			// Each pass resumes after the previous frame. A zero frame ends the loop.
			frame = NativeCallsHelper.FindWindowEx(hchild, frame, "Frame Tab", null);
			if ((frame != IntPtr.Zero) && IsWindowVisible(frame))
			{
				// Found frame tab, walk down to the WhatsnewerBar
				IntPtr tab = NativeCallsHelper.FindWindowEx(frame, IntPtr.Zero, "TabWindowClass", null);
				IntPtr baseBar = (tab != IntPtr.Zero)
					? NativeCallsHelper.FindWindowEx(tab, IntPtr.Zero, "BaseBar", null) : IntPtr.Zero;
				IntPtr rebar = (baseBar != IntPtr.Zero)
					? NativeCallsHelper.FindWindowEx(baseBar, IntPtr.Zero, "ReBarWindow32", null) : IntPtr.Zero;
				IntPtr bar = (rebar != IntPtr.Zero)
					? NativeCallsHelper.FindWindowEx(rebar, IntPtr.Zero, null, "WhatsnewerBar") : IntPtr.Zero;

				if (bar != IntPtr.Zero)
				{
					if (!IsWindowVisible(bar))
					{
						// Trigger show WhatsNewer bar once again to make it visible
						object ObjectIndex = "{CE8B48CC-BFDC-4e2a-8A06-2E53F2D83407}";
						object Show = true;
						object Size = null;
						Explorer.ShowBrowserBar(ref ObjectIndex, ref Show, ref Size);
					}

					NativeCallsHelper.PostMessage(bar, (uint)Message, IntPtr.Zero, IntPtr.Zero);
					BarFound = true;
				}
			}

		} while ((BarFound == false) && (frame != IntPtr.Zero));

		return BarFound;
	}


	/// <summary>
	/// Reads only the window's own WS_VISIBLE style bit. A window that has the bit but sits under a
	/// hidden parent still counts as visible here.
	/// </summary>
	private bool IsWindowVisible(IntPtr hWnd)
	{
		uint WindowStyle = NativeCallsHelper.GetWindowLong(hWnd, (int)WND_Offset.GWL_STYLE);

		// Check if window's WS_VISIBLE flag is set
		if ((WindowStyle & (uint)WindowStyles.WS_VISIBLE) == (uint)WindowStyles.WS_VISIBLE)
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	private int GetIEVersion()
	{
		// The default "7" is used when the Version value is absent.
		string IEVersion = (string)Registry.GetValue(
			@"HKEY_LOCAL_MACHINE\Software\Microsoft\Internet Explorer",
			"Version",
			"7");

		string[] Numbers = IEVersion.Split('.');
		// Only the text before the first dot is used, so "8.0.6001" gives 8.
		return Convert.ToInt32(Numbers[0]);
	}

	// DeskBand overrides
	protected override void Dispose(bool disposing)
	{
		// components owns the three ContextMenuStrips created in InitializeComponent. base.Dispose
		// handles the child controls.
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private System.ComponentModel.IContainer components;
	private System.Windows.Forms.ToolStrip toolStrip1;
	private System.Windows.Forms.ToolStripButton toolStripButton1;
	private System.Windows.Forms.ContextMenuStrip SummariesMenuStrip;
	private System.Windows.Forms.ToolStripButton toolStripButton2;
	/// <summary>
	/// Help split button: clicking the button opens About, and its drop-down is HelpMenuStrip.
	/// </summary>
	private System.Windows.Forms.ToolStripSplitButton toolStripSplitButton2;
	private System.Windows.Forms.ContextMenuStrip HelpMenuStrip;
	private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
	private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2;
	private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem3;
	private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem4;
	private System.Windows.Forms.ToolStripButton toolStripButton4;
	/// <summary>
	/// Filtering split button: clicking the button opens the filtering help topic, and its
	/// drop-down is FilteringMenuStrip.
	/// </summary>
	private System.Windows.Forms.ToolStripSplitButton toolStripSplitButton1;
	private System.Windows.Forms.ContextMenuStrip FilteringMenuStrip;
	private System.Windows.Forms.ToolStripMenuItem howToFilterToolStripMenuItem;
	private System.Windows.Forms.ToolStripMenuItem showFiltersToolStripMenuItem;
	private System.Windows.Forms.ToolStripMenuItem clearAllFiltersToolStripMenuItem;
	private System.Windows.Forms.ToolStripButton toolStripButton3;
	private System.Windows.Forms.ToolStripMenuItem hideFiltersToolStripMenuItem;

	#region Component Designer generated code
	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
        this.components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NorvevoBand));
        this.SummariesMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.HelpMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripSplitButton2 = new System.Windows.Forms.ToolStripSplitButton();
        this.toolStrip1 = new System.Windows.Forms.ToolStrip();
        this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
        this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
        this.toolStripButton4 = new System.Windows.Forms.ToolStripButton();
        this.toolStripButton3 = new System.Windows.Forms.ToolStripButton();
        this.toolStripSplitButton1 = new System.Windows.Forms.ToolStripSplitButton();
        this.FilteringMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.howToFilterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.showFiltersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.hideFiltersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.clearAllFiltersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.HelpMenuStrip.SuspendLayout();
        this.toolStrip1.SuspendLayout();
        this.FilteringMenuStrip.SuspendLayout();
        this.SuspendLayout();
        // 
        // SummariesMenuStrip
        // 
        this.SummariesMenuStrip.Name = "SummariesMenuStrip";
        this.SummariesMenuStrip.ShowImageMargin = false;
        this.SummariesMenuStrip.ShowItemToolTips = false;
        this.SummariesMenuStrip.Size = new System.Drawing.Size(36, 4);
        // 
        // HelpMenuStrip
        // 
        this.HelpMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1,
            this.toolStripMenuItem2,
            this.toolStripMenuItem4,
            this.toolStripMenuItem3});
        this.HelpMenuStrip.Name = "HelpMenuStrip";
        this.HelpMenuStrip.OwnerItem = this.toolStripSplitButton2;
        this.HelpMenuStrip.ShowItemToolTips = false;
        this.HelpMenuStrip.Size = new System.Drawing.Size(218, 92);
        // 
        // toolStripMenuItem1
        // 
        this.toolStripMenuItem1.Name = "toolStripMenuItem1";
        this.toolStripMenuItem1.Size = new System.Drawing.Size(217, 22);
        this.toolStripMenuItem1.Text = "Help Contents";
        this.toolStripMenuItem1.Click += new System.EventHandler(this.OnHelpContent);
        // 
        // toolStripMenuItem2
        // 
        this.toolStripMenuItem2.Name = "toolStripMenuItem2";
        this.toolStripMenuItem2.Size = new System.Drawing.Size(217, 22);
        this.toolStripMenuItem2.Text = "Help Index";
        this.toolStripMenuItem2.Click += new System.EventHandler(this.OnHelpIndex);
        // 
        // toolStripMenuItem4
        // 
        this.toolStripMenuItem4.Name = "toolStripMenuItem4";
        this.toolStripMenuItem4.Size = new System.Drawing.Size(217, 22);
        this.toolStripMenuItem4.Text = "Visit What\'sNewer Home Page";
        // 
        // toolStripMenuItem3
        // 
        this.toolStripMenuItem3.Name = "toolStripMenuItem3";
        this.toolStripMenuItem3.Size = new System.Drawing.Size(217, 22);
        this.toolStripMenuItem3.Text = "About What\'sNewer";
        this.toolStripMenuItem3.Click += new System.EventHandler(this.OnAbout);
        // 
        // toolStripSplitButton2
        // 
        this.toolStripSplitButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.toolStripSplitButton2.DropDown = this.HelpMenuStrip;
        this.toolStripSplitButton2.Image = global::NorvevoDeskband.Properties.Resources.Help;
        this.toolStripSplitButton2.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.toolStripSplitButton2.Name = "toolStripSplitButton2";
        this.toolStripSplitButton2.Size = new System.Drawing.Size(32, 20);
        this.toolStripSplitButton2.Text = "About What\'sNewer";
        this.toolStripSplitButton2.ButtonClick += new System.EventHandler(this.OnHelpButton);
        // 
        // toolStrip1
        // 
        this.toolStrip1.BackColor = System.Drawing.Color.Transparent;
        this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
        this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton1,
            this.toolStripButton2,
            this.toolStripButton4,
            this.toolStripButton3,
            this.toolStripSplitButton1,
            this.toolStripSplitButton2});
        this.toolStrip1.Location = new System.Drawing.Point(0, 0);
        this.toolStrip1.Name = "toolStrip1";
        this.toolStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
        this.toolStrip1.Size = new System.Drawing.Size(164, 25);
        this.toolStrip1.TabIndex = 1;
        this.toolStrip1.Text = "WhatsNewer Control Bar";
        // 
        // toolStripButton1
        // 
        this.toolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.toolStripButton1.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton1.Image")));
        this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.toolStripButton1.Name = "toolStripButton1";
        this.toolStripButton1.Size = new System.Drawing.Size(23, 22);
        this.toolStripButton1.Text = "Open What\'sNewer Bar";
        this.toolStripButton1.ToolTipText = "Open What\'sNewer Favorites";
        this.toolStripButton1.Click += new System.EventHandler(this.OnFavoritesBar);
        // 
        // toolStripButton2
        // 
        this.toolStripButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.toolStripButton2.Image = global::NorvevoDeskband.Properties.Resources.AutowatchThisPage;
        this.toolStripButton2.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.toolStripButton2.Name = "toolStripButton2";
        this.toolStripButton2.Size = new System.Drawing.Size(23, 22);
        this.toolStripButton2.Text = "Autowatch the Opened Page";
        this.toolStripButton2.ToolTipText = "Automatically Track the Opened Page";
        this.toolStripButton2.Click += new System.EventHandler(this.OnAutowatchThisPage);
        // 
        // toolStripButton4
        // 
        this.toolStripButton4.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.toolStripButton4.Image = global::NorvevoDeskband.Properties.Resources.Alerts;
        this.toolStripButton4.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.toolStripButton4.Name = "toolStripButton4";
        this.toolStripButton4.Size = new System.Drawing.Size(23, 22);
        this.toolStripButton4.Text = "toolStripButton4";
        this.toolStripButton4.ToolTipText = "Open What\'sNewer Alerts";
        this.toolStripButton4.Click += new System.EventHandler(this.OnAlerts);
        // 
        // toolStripButton3
        // 
        this.toolStripButton3.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.toolStripButton3.Image = global::NorvevoDeskband.Properties.Resources.LocateNewsBtn;
        this.toolStripButton3.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.toolStripButton3.Name = "toolStripButton3";
        this.toolStripButton3.Size = new System.Drawing.Size(23, 22);
        this.toolStripButton3.Text = "toolStripButton3";
        this.toolStripButton3.ToolTipText = "Locate News";
        this.toolStripButton3.Click += new System.EventHandler(this.OnLocateNews);
        // 
        // toolStripSplitButton1
        // 
        this.toolStripSplitButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.toolStripSplitButton1.DropDown = this.FilteringMenuStrip;
        this.toolStripSplitButton1.Image = ((System.Drawing.Image)(resources.GetObject("toolStripSplitButton1.Image")));
        this.toolStripSplitButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.toolStripSplitButton1.Name = "toolStripSplitButton1";
        this.toolStripSplitButton1.Size = new System.Drawing.Size(32, 22);
        this.toolStripSplitButton1.Text = "toolStripSplitButton1";
        this.toolStripSplitButton1.ToolTipText = "Filtering";
        this.toolStripSplitButton1.ButtonClick += new System.EventHandler(this.OnHowToFilter);
        // 
        // FilteringMenuStrip
        // 
        this.FilteringMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.howToFilterToolStripMenuItem,
            this.showFiltersToolStripMenuItem,
            this.hideFiltersToolStripMenuItem,
            this.clearAllFiltersToolStripMenuItem});
        this.FilteringMenuStrip.Name = "FilteringMenuStrip";
        this.FilteringMenuStrip.Size = new System.Drawing.Size(146, 92);
        // 
        // howToFilterToolStripMenuItem
        // 
        this.howToFilterToolStripMenuItem.Name = "howToFilterToolStripMenuItem";
        this.howToFilterToolStripMenuItem.Size = new System.Drawing.Size(145, 22);
        this.howToFilterToolStripMenuItem.Text = "How To Filter";
        this.howToFilterToolStripMenuItem.Click += new System.EventHandler(this.OnHowToFilter);
        // 
        // showFiltersToolStripMenuItem
        // 
        this.showFiltersToolStripMenuItem.Name = "showFiltersToolStripMenuItem";
        this.showFiltersToolStripMenuItem.Size = new System.Drawing.Size(145, 22);
        this.showFiltersToolStripMenuItem.Text = "Show Filters";
        this.showFiltersToolStripMenuItem.Click += new System.EventHandler(this.OnShowFilters);
        // 
        // hideFiltersToolStripMenuItem
        // 
        this.hideFiltersToolStripMenuItem.Name = "hideFiltersToolStripMenuItem";
        this.hideFiltersToolStripMenuItem.Size = new System.Drawing.Size(145, 22);
        this.hideFiltersToolStripMenuItem.Text = "Hide Filters";
        this.hideFiltersToolStripMenuItem.Click += new System.EventHandler(this.OnHideFilters);
        // 
        // clearAllFiltersToolStripMenuItem
        // 
        this.clearAllFiltersToolStripMenuItem.Name = "clearAllFiltersToolStripMenuItem";
        this.clearAllFiltersToolStripMenuItem.Size = new System.Drawing.Size(145, 22);
        this.clearAllFiltersToolStripMenuItem.Text = "Clear All Filters";
        this.clearAllFiltersToolStripMenuItem.Click += new System.EventHandler(this.OnClearFilters);
        // 
        // NorvevoBand
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.BackColor = System.Drawing.Color.Transparent;
        this.Controls.Add(this.toolStrip1);
        this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.MaximumSize = new System.Drawing.Size(164, 23);
        this.MinimumSize = new System.Drawing.Size(164, 23);
        this.Name = "NorvevoBand";
        this.Size = new System.Drawing.Size(164, 23);
        this.Load += new System.EventHandler(this.OnLoad);
        this.HelpMenuStrip.ResumeLayout(false);
        this.toolStrip1.ResumeLayout(false);
        this.toolStrip1.PerformLayout();
        this.FilteringMenuStrip.ResumeLayout(false);
        this.ResumeLayout(false);
        this.PerformLayout();

	}

	#endregion

}

}
