/*
 * NSWindowController subclass that exposes the base IsDirectBinding flag as a public read-write
 * property.
 */
using AppKit;


namespace quameVik.CoreModule
{
	public class tbWindowController : NSWindowController
	{
		public bool IsDirectBinding

		{
			get
			{
				return base.IsDirectBinding;
			}
			set
			{
				base.IsDirectBinding = value;
			}
		}

		public tbWindowController()
		{

		}


	}
}
