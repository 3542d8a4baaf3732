// Stand-in for the macOS Security framework: SecRecord, holding only the members this program calls.
// A record is a keychain item's attributes (kind, service, account, label) and its secret value.
using System;
using Foundation;

namespace Security
{
	public class SecRecord : IDisposable
	{
		public SecRecord (SecKind secKind)
		{
			Kind = secKind;
		}

		internal SecKind Kind { get; }

		public string Service { get; set; }
		public string Account { get; set; }
		public string Label { get; set; }
		public NSData ValueData { get; set; }

		public void Dispose () { }
	}
}
