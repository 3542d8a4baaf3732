// Stand-in for the macOS ObjCRuntime framework: Selector (a method name; sending it calls the [Export]/[Action] method of that name), holding only the members this program calls.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using Foundation;

namespace ObjCRuntime
{
	public class Selector : IEquatable<Selector>
	{
		static readonly ConcurrentDictionary<string, IntPtr> handles = new ConcurrentDictionary<string, IntPtr> ();
		static readonly ConcurrentDictionary<(Type, string), MethodInfo> methods = new ConcurrentDictionary<(Type, string), MethodInfo> ();

		public Selector (string name)
		{
			Name = name ?? throw new ArgumentNullException (nameof (name));
			Handle = GetHandle (name);
		}

		public string Name { get; }
		public IntPtr Handle { get; }

		public static IntPtr GetHandle (string name) => handles.GetOrAdd (name, n => NSObject.NewHandle ());

		// The method of target's type (or a base type) exported under this selector, or null.
		internal static MethodInfo FindMethod (Type type, string selector)
		{
			return methods.GetOrAdd ((type, selector), key => {
				const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
				for (var t = key.Item1; t != null; t = t.BaseType) {
					foreach (var m in t.GetMethods (flags)) {
						var ex = m.GetCustomAttribute<ExportAttribute> (false);
						if (ex != null && ex.Selector == key.Item2)
							return m;
					}
				}
				return null;
			});
		}

		// Calls the method this selector names on target, passing as many of args as it takes.
		// Returns false when target has no such method (on macOS: "unrecognized selector").
		internal bool Send (object target, params object [] args)
		{
			if (target == null)
				return false;
			var m = FindMethod (target.GetType (), Name);
			if (m == null) {
				Console.Error.WriteLine ($"-[{target.GetType ().Name} {Name}]: unrecognized selector sent to instance");
				return false;
			}
			var ps = m.GetParameters ();
			var call = new object [ps.Length];
			for (int i = 0; i < ps.Length; i++) {
				var a = args != null && i < args.Length ? args [i] : null;
				call [i] = a != null && ps [i].ParameterType.IsInstanceOfType (a) ? a : (ps [i].ParameterType.IsValueType ? Activator.CreateInstance (ps [i].ParameterType) : null);
			}
			try {
				m.Invoke (target, call);
			} catch (TargetInvocationException e) when (e.InnerException != null) {
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture (e.InnerException).Throw ();
			}
			return true;
		}

		public bool Equals (Selector other) => other != null && other.Name == Name;
		public override bool Equals (object obj) => Equals (obj as Selector);
		public override int GetHashCode () => Name.GetHashCode ();
		public override string ToString () => Name;
	}
}
