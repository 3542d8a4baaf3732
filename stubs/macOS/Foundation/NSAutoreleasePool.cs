// Stand-in for the macOS Foundation framework: NSAutoreleasePool (memory is managed by .NET here: the pool holds nothing), holding only the members this program calls.
namespace Foundation
{
	public class NSAutoreleasePool : NSObject
	{
		public NSAutoreleasePool () { }
	}
}
