/*
 * Event argument carrying one boolean Result that handlers can read and set.
 */
using System;
using quameVik.CoreFoundation;

namespace quameVik.CoreModule
{
	public class InstallDriverArg : EventArgs
	{
		private bool _result;

		public bool Result {
			get {
				return this._result;
			}
			set {
				this._result = value;
			}
		}
	}
}
