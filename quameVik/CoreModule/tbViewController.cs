/*
 * NSViewController subclass that makes the base IsDirectBinding flag publicly readable and
 * writable.
 */
using AppKit;
using Foundation;

namespace quameVik.CoreModule
{
	public class tbViewController : NSViewController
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

		public tbViewController()
		{


		}


	}

}
