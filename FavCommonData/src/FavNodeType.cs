/*
 * Classifies favorites tree nodes as folder, internet or local shortcut, or unknown.
 */
namespace FavCommonData {
//===============================================================
public enum FavNodeType {
	Folder,
	
	InternetShortcutHttp,
	InternetShortcutFpt,
	
	LocalShortcutFolder,
	LocalShortcutFile,
	
	Unknown
}
//============
}
