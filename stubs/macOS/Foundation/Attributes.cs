// Stand-in for the macOS Foundation framework: the binding attributes (Register, Export, Outlet), holding only the members this program calls.
using System;

namespace Foundation
{
	[AttributeUsage (AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Struct)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute () { }
		public RegisterAttribute (string name) { Name = name; }
		public RegisterAttribute (string name, bool isWrapper) { Name = name; IsWrapper = isWrapper; }

		public string Name { get; set; }
		public bool IsWrapper { get; set; }
	}

	[AttributeUsage (AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property)]
	public class ExportAttribute : Attribute
	{
		public ExportAttribute () { }
		public ExportAttribute (string selector) { Selector = selector; }

		public string Selector { get; set; }
	}

	[AttributeUsage (AttributeTargets.Property)]
	public sealed class OutletAttribute : ExportAttribute
	{
		public OutletAttribute () { }
		public OutletAttribute (string name) : base (name) { }
	}
}
