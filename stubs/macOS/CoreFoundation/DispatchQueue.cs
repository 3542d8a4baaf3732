// Stand-in for the macOS CoreFoundation framework: DispatchQueue (a named queue handed to capture outputs; no capture device delivers work to it here), holding only the members this program calls.
namespace CoreFoundation
{
	public class DispatchQueue
	{
		public DispatchQueue (string label, bool concurrent)
		{
			Label = label;
		}

		public string Label { get; }
	}
}
