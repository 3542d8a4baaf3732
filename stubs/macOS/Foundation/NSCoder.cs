// Stand-in for the macOS Foundation framework: NSCoder, holding only the members this program calls.
namespace Foundation
{
	public class NSCoder : NSObject
	{
	}
}
