// Stand-in for the macOS Foundation framework: NSCoder (the archive a nib object is made from; nibs here are read by the AppKit stand-in, so it holds nothing), holding only the members this program calls.
namespace Foundation
{
	public class NSCoder : NSObject
	{
	}
}
