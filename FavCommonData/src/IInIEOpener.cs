/*
 * Lets callers open an address either in a new tab or the current tab.
 */
namespace FavCommonData {
//===============================================================
public interface IInIEOpener {
	void RunInNewTab (string Address);
	void RunInCurrentTab (string Address);
}
//============
}
