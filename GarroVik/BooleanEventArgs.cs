/*
 * Carries a boolean result with a string tag; the one-argument constructor sets the tag to empty.
 */
using System;
namespace GarroVik
{
	public class BooleanEventArgs :EventArgs
	{
		public bool Result {get;set;}
		public String Tag { get; set; }
		public BooleanEventArgs(bool value) : base() 
		{
			Tag = "";
			Result = value;
		}
		public BooleanEventArgs(bool value,string tag)
		{
			Tag = tag;
			Result = value;
		}
	}
}
