// Stands in for MFC's CWnd::Default (the MFC DLL): the window's default processing of the message it is
// handling.

internal unsafe partial class Module1
{
	/// <summary>The stand-in windows (stubs/Windows.cs) have no default processing: every message gives 0.</summary>
	internal static int DefaultProcessing(NativeWindowObject* window)
	{
		return 0;
	}
}
