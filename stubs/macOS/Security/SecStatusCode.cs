// Stand-in for the macOS Security framework: SecStatusCode, SecKind, holding only the members this program calls.
namespace Security
{
	// OSStatus values as the Security framework gives them.
	public enum SecStatusCode
	{
		Success = 0,
		Param = -50,
		DuplicateItem = -25299,
		ItemNotFound = -25300,
	}

	public enum SecKind
	{
		InternetPassword,
	}
}
