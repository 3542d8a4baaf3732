// Stand-in for the macOS ObjCRuntime framework: Class (an Objective-C class: its name is the [Register] name of a managed type), holding only the members this program calls.
using System;
using System.Collections.Concurrent;
using System.Reflection;
using Foundation;

namespace ObjCRuntime
{
	public class Class
	{
		static readonly ConcurrentDictionary<string, IntPtr> handles = new ConcurrentDictionary<string, IntPtr> ();

		public Class (Type type)
		{
			var reg = type.GetCustomAttribute<RegisterAttribute> (false);
			Name = !string.IsNullOrEmpty (reg?.Name) ? reg.Name : type.Name;
			Handle = GetHandle (Name);
		}

		public Class (string name)
		{
			Name = name;
			Handle = GetHandle (name);
		}

		public string Name { get; }
		public IntPtr Handle { get; }

		public static IntPtr GetHandle (string name) => handles.GetOrAdd (name, n => NSObject.NewHandle ());

		public override string ToString () => Name;
	}
}
