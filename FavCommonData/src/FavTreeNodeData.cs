/*
 * Holds the data behind one favorites tree node and, for internet shortcuts, tells whether the
 * target changed since its last recorded visit. WasChanged reads the shared static HistoryData
 * table, which another thread may be reloading, and compares visit times for both the URL and its
 * redirect. Also declares the option sets for watch scheduling.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace FavCommonData {
//=================================================================================
public class FavTreeNodeData {
	public FavNodeType NodeType;
	public string URL = "";
	public string IconPath = "";
	public int Order;
	public System.Drawing.Icon CachedIcon;
	
	public object SpecificData;
	
	public bool WasChanged() {
		// Waits at most ten times 100 ms, about one second, for a reload to finish, then goes on
		// regardless.
		for (int k = 10; HistoryData.InsideReloading  &&  k > 0; k-- ) {
			System.Threading.Thread.Sleep (100);
		}
		
		// SpecificData must hold an InternetShortcutData; any other value leaves data null.
		InternetShortcutData data = SpecificData as InternetShortcutData;
		
		// No recorded change means there is nothing to report.
		if (data.LastChange == InternetShortcutData.NeverTime) { return false; }
		//_______________________________
		// compare with History
		if (HistoryData.HistoryList.Contains (URL)  ||  
			HistoryData.HistoryList.Contains (data.RedirectedURL)  ) {
			
			// NeverTime marks no visit and loses to any real one. Each entry is read once, as a
			// reload on another thread may clear the table after the check above.
			DateTime dtHistory = InternetShortcutData.NeverTime;
			HistoryData.VisitData hData = HistoryData.HistoryList[URL] as HistoryData.VisitData;
			if (hData != null) {
				dtHistory = hData.VisitDateTime;
			}
	
			DateTime dtHistory2 = InternetShortcutData.NeverTime;
			HistoryData.VisitData hData2 = (data.RedirectedURL != "") ? HistoryData.HistoryList[data.RedirectedURL] as HistoryData.VisitData : null;
			if (hData2 != null) {
				dtHistory2 = hData2.VisitDateTime;
			}

			// The later of the two visits counts: visits at 10:00 and 12:00 with a change at 11:00
			// give false.
			DateTime dtHistoryMax = dtHistory;
			if (dtHistoryMax < dtHistory2) {
				dtHistoryMax = dtHistory2;
			}
		
			if (data.LastChange > dtHistoryMax) {
				return true;
			}
	
			return false;
		}
		

		
		// Neither address appears in history, so the page counts as changed.
		return true;
	}
}

//=================================================================================
public enum WatchSchedulingTypes {Weekly, Daily, Periodically}
//---------------------------
public enum WeeklyDays {Mon, Tue, Wed, Thu, Fri, Sat, Sun}
//---------------------------
public enum DailyTimes {
	 /// <summary>
	 /// Implicit values run 0 to 47 in half-hour steps, so _13_30 is 27.
	 /// </summary>
	 _00_00,  _00_30, 
	 _01_00,  _01_30,
	 _02_00,  _02_30,
	 _03_00,  _03_30,
	
	 _04_00,  _04_30, 
	 _05_00,  _05_30,
	 _06_00,  _06_30,
	 _07_00,  _07_30,
	
	 _08_00,  _08_30, 
	 _09_00,  _09_30,
	 _10_00,  _10_30,
	 _11_00,  _11_30,
	
	 _12_00,  _12_30, 
	 _13_00,  _13_30,
	 _14_00,  _14_30,
	 _15_00,  _15_30,
	
	 _16_00,  _16_30, 
	 _17_00,  _17_30,
	 _18_00,  _18_30,
	 _19_00,  _19_30,
	
	 _20_00,  _20_30, 
	 _21_00,  _21_30,
	 _22_00,  _22_30,
	 _23_00,  _23_30
}
//============
}
