// Stand-in for the macOS JavaScriptCore framework: the namespace only, holding no members, as this program calls none; only a using line names it (TBWebView.cs).
namespace JavaScriptCore
{
	// Makes the namespace exist for those using lines; nothing uses the type.
	internal static class JavaScriptCoreNamespace
	{
	}
}
