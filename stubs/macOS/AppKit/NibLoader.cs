// Stand-in for the macOS AppKit framework: nib loading, holding only what this program's nibs need.
// Reads Resources/<name>.xib (Interface Builder's XML), creates each object (a customClass through [Register]), builds the
// view tree, sets outlets, targets and actions, then sends AwakeFromNib. A nib that is not there fails as on macOS.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	static class NibLoader
	{
		const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// Interface Builder element names whose class is not "NS" + the name.
		static readonly Dictionary<string, string> classNames = new Dictionary<string, string> {
			["customView"] = "AppKit.NSView",
			["view"] = "AppKit.NSView",
			["customObject"] = "Foundation.NSObject",
			["webView"] = "WebKit.WebView",
		};

		static readonly Dictionary<string, Type> registered = new Dictionary<string, Type> ();

		internal static string PathFor (string nibName) => Path.Combine (AppContext.BaseDirectory, "Resources", nibName + ".xib");

		internal static void Load (string nibName, NSObject owner)
		{
			var path = PathFor (nibName ?? "");
			if (string.IsNullOrEmpty (nibName) || !File.Exists (path))
				throw new InvalidOperationException ($"NSInternalInconsistencyException: Could not load NIB in bundle: '{AppContext.BaseDirectory}' with name '{nibName}'");
			new Nib (owner).Load (XDocument.Load (path));
		}

		sealed class Nib
		{
			readonly Dictionary<string, object> objects = new Dictionary<string, object> ();
			readonly List<object> created = new List<object> ();
			readonly List<(object source, XElement connection)> connections = new List<(object, XElement)> ();
			readonly List<NSWindow> visibleAtLaunch = new List<NSWindow> ();
			readonly NSObject owner;

			public Nib (NSObject owner)
			{
				this.owner = owner;
				objects ["-2"] = owner;
				objects ["-1"] = null;
				objects ["-3"] = NSApplication.SharedApplication;
			}

			public void Load (XDocument doc)
			{
				var top = doc.Root?.Element ("objects");
				if (top == null)
					throw new InvalidOperationException ("The nib has no <objects> element.");
				foreach (var e in top.Elements ())
					Create (e);
				foreach (var (source, c) in connections)
					Connect (source, c);
				foreach (var o in created.Prepend (owner))
					Awake (o);
				foreach (var w in visibleAtLaunch)
					w.MakeKeyAndOrderFront (null);
			}

			// One object of a nib (a table's prototype cell view) made afresh: its own subviews and connections, then AwakeFromNib.
			public object LoadOne (XElement e)
			{
				var o = Create (e);
				foreach (var (source, c) in connections)
					Connect (source, c);
				foreach (var x in created)
					Awake (x);
				return o;
			}

			// Placeholders stand for objects that exist already: File's Owner (-2), First Responder (-1), the application (-3).
			object Create (XElement e)
			{
				var id = (string) e.Attribute ("id");
				object o;
				switch (id) {
				case "-2": o = owner; break;
				case "-1": o = null; break;
				case "-3": o = NSApplication.SharedApplication; break;
				default: o = New (e); break;
				}
				if (id != null)
					objects [id] = o;
				if (o != null && id != "-2" && id != "-1" && id != "-3")
					created.Add (o);
				if (o != null)
					Fill (o, e);
				return o;
			}

			object New (XElement e)
			{
				var custom = (string) e.Attribute ("customClass");
				var type = custom != null ? FindRegistered (custom) : FindStandard (e.Name.LocalName);
				if (type == null)
					throw new InvalidOperationException ($"Unknown class '{custom ?? e.Name.LocalName}' in the nib.");
				var coder = type.GetConstructor (Members & ~BindingFlags.DeclaredOnly, null, new [] { typeof (NSCoder) }, null);
				if (coder != null)
					return coder.Invoke (new object [] { new NSCoder () });
				var handle = type.GetConstructor (Members & ~BindingFlags.DeclaredOnly, null, new [] { typeof (IntPtr) }, null);
				if (handle != null)
					return handle.Invoke (new object [] { IntPtr.Zero });
				return Activator.CreateInstance (type, true);
			}

			void Fill (object o, XElement e)
			{
				switch (o) {
				case NSWindow w: FillWindow (w, e); break;
				case NSView v: FillView (v, e); break;
				case NSMenu m: FillMenu (m, e); break;
				case NSMenuItem i: FillMenuItem (i, e); break;
				case NSTableColumn c: FillTableColumn (c, e); break;
				case NSTabViewItem t: FillTabViewItem (t, e); break;
				}
				var conns = e.Element ("connections");
				if (conns != null)
					foreach (var c in conns.Elements ())
						connections.Add ((o, c));
			}

			void FillWindow (NSWindow w, XElement e)
			{
				var content = Rect (e, "contentRect") ?? new CGRect (0, 0, 480, 270);
				var mask = e.Elements ("windowStyleMask").FirstOrDefault ();
				NSWindowStyle style = 0;
				if (mask != null) {
					if (Yes (mask, "titled")) style |= NSWindowStyle.Titled;
					if (Yes (mask, "closable")) style |= NSWindowStyle.Closable;
					if (Yes (mask, "miniaturizable")) style |= NSWindowStyle.Miniaturizable;
					if (Yes (mask, "resizable")) style |= NSWindowStyle.Resizable;
					if (Yes (mask, "fullSizeContentView")) style |= NSWindowStyle.FullSizeContentView;
					if (Yes (mask, "nonactivatingPanel")) style |= NSWindowStyle.NonactivatingPanel;
				} else
					style = NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Miniaturizable | NSWindowStyle.Resizable;
				w.ReplaceStyle (style, content);
				if (e.Attribute ("title") != null)
					w.Title = (string) e.Attribute ("title");
				if (e.Attribute ("identifier") != null)
					w.Identifier = (string) e.Attribute ("identifier");
				if (e.Attribute ("releasedWhenClosed") != null)
					w.ReleasedWhenClosed = Yes (e, "releasedWhenClosed");
				if (e.Attribute ("hasShadow") != null)
					w.HasShadow = Yes (e, "hasShadow");
				if (Size (e, "minSize") is CGSize min)
					w.MinSize = min;
				var cv = e.Elements ().FirstOrDefault (x => (string) x.Attribute ("key") == "contentView");
				if (cv != null && Create (cv) is NSView contentView)
					w.ContentView = contentView;
				if ((string) e.Attribute ("visibleAtLaunch") != "NO")
					visibleAtLaunch.Add (w);
			}

			void FillView (NSView v, XElement e)
			{
				if (Rect (e, "frame") is CGRect frame)
					v.Frame = frame;
				var mask = e.Elements ("autoresizingMask").FirstOrDefault ();
				if (mask != null) {
					NSViewResizingMask m = 0;
					if (Yes (mask, "flexibleMinX")) m |= NSViewResizingMask.MinXMargin;
					if (Yes (mask, "widthSizable")) m |= NSViewResizingMask.WidthSizable;
					if (Yes (mask, "flexibleMaxX")) m |= NSViewResizingMask.MaxXMargin;
					if (Yes (mask, "flexibleMinY")) m |= NSViewResizingMask.MinYMargin;
					if (Yes (mask, "heightSizable")) m |= NSViewResizingMask.HeightSizable;
					if (Yes (mask, "flexibleMaxY")) m |= NSViewResizingMask.MaxYMargin;
					v.AutoresizingMask = m;
				}
				if (Yes (e, "hidden"))
					v.Hidden = true;
				if (e.Attribute ("tag") != null)
					v.Tag = Int (e, "tag");
				if (e.Attribute ("identifier") != null)
					v.Identifier = (string) e.Attribute ("identifier");
				var tip = (string) e.Attribute ("toolTip") ?? (string) e.Elements ("string").FirstOrDefault (x => (string) x.Attribute ("key") == "toolTip");
				if (tip != null)
					v.ToolTip = tip;
				if (v is NSControl control)
					FillControl (control, e);
				var sub = e.Element ("subviews");
				if (sub != null)
					foreach (var child in sub.Elements ())
						if (Create (child) is NSView cv)
							v.AddSubview (cv);
				FillKind (v, e);
			}

			// A control's settings stand on its element or on its cell element (<buttonCell key="cell" title=...>).
			void FillControl (NSControl control, XElement e)
			{
				var cell = e.Elements ().FirstOrDefault (x => (string) x.Attribute ("key") == "cell");
				if (cell?.Attribute ("customClass") != null && New (cell) is NSCell custom) {
					control.Cell = custom;
					created.Add (custom);
				}
				foreach (var src in cell == null ? new [] { e } : new [] { cell, e }) {
					var title = (string) src.Attribute ("title") ?? (string) src.Attribute ("stringValue");
					if (title != null) {
						if (control is NSButton b)
							b.Title = title;
						else
							control.StringValue = title;
					}
					if (src.Attribute ("tag") != null)
						control.Tag = Int (src, "tag");
					if ((string) src.Attribute ("enabled") == "NO")
						control.Enabled = false;
					if (src.Elements ("font").FirstOrDefault () is XElement font)
						control.Font = Font (font);
					if (src.Attribute ("alignment") is XAttribute a && Enum.TryParse<NSTextAlignment> (a.Value, true, out var al))
						control.Alignment = al;
					if (src.Attribute ("lineBreakMode") is XAttribute lb && Enum.TryParse<NSLineBreakMode> (lb.Value, true, out var lbm))
						control.LineBreakMode = lbm;
					var image = (string) src.Attribute ("image");
					if (control is NSButton button) {
						if (image != null)
							button.Image = NSImage.ImageNamed (image);
						if ((string) src.Attribute ("state") == "on")
							button.State = NSCellStateValue.On;
						if (src.Attribute ("keyEquivalent") != null)
							button.KeyEquivalent = (string) src.Attribute ("keyEquivalent");
						if (src.Attribute ("imagePosition") is XAttribute ip && Enum.TryParse<NSCellImagePosition> ("Image" + ip.Value, true, out var pos))
							button.ImagePosition = pos;
						if (src.Attribute ("type") is XAttribute t)
							button.SetButtonType (t.Value switch {
								"check" => NSButtonType.Switch, "radio" => NSButtonType.Radio, "toggle" => NSButtonType.Toggle,
								"push" => NSButtonType.MomentaryPushIn, "pushOnPushOff" => NSButtonType.PushOnPushOff, _ => NSButtonType.MomentaryPushIn
							});
						if ((string) src.Attribute ("bordered") == "NO")
							button.Bordered = false;
					} else if (control is NSImageView iv && image != null)
						iv.Image = NSImage.ImageNamed (image);
					if (control is NSTextField field) {
						if (src.Attribute ("placeholderString") != null)
							field.PlaceholderString = (string) src.Attribute ("placeholderString");
						if (src.Attribute ("editable") != null)
							field.Editable = Yes (src, "editable");
						if (src.Attribute ("selectable") != null)
							field.Selectable = Yes (src, "selectable");
						if (src.Attribute ("drawsBackground") != null)
							field.DrawsBackground = Yes (src, "drawsBackground");
					}
				}
				var menu = (cell ?? e).Elements ("menu").FirstOrDefault ();
				if (menu != null && control is NSPopUpButton popup && Create (menu) is NSMenu m)
					popup.Menu = m;
			}

			// Views that hold other views under keys: a scroll view's document view, a box's content, a table's columns, tab items.
			void FillKind (NSView v, XElement e)
			{
				switch (v) {
				case NSScrollView scroll:
					var clip = e.Elements ().FirstOrDefault (x => (string) x.Attribute ("key") == "contentView");
					var doc = clip?.Element ("subviews")?.Elements ().FirstOrDefault () ?? e.Elements ().FirstOrDefault (x => (string) x.Attribute ("key") == "documentView");
					if (doc != null && Create (doc) is NSView document)
						scroll.DocumentView = document;
					break;
				case NSBox box:
					var bc = e.Elements ().FirstOrDefault (x => (string) x.Attribute ("key") == "contentView");
					if (bc != null && Create (bc) is NSView boxContent)
						box.ContentView = boxContent;
					if (e.Attribute ("title") != null)
						box.Title = (string) e.Attribute ("title");
					break;
				case NSTableView table:
					if (e.Attribute ("rowHeight") != null)
						table.RowHeight = (nfloat) Double (e, "rowHeight");
					var cols = e.Element ("tableColumns");
					if (cols != null)
						foreach (var c in cols.Elements ()) {
							if (!(Create (c) is NSTableColumn column))
								continue;
							table.AddColumn (column);
							foreach (var proto in c.Element ("prototypeCellViews")?.Elements () ?? Enumerable.Empty<XElement> ()) {
								var template = proto;
								table.Prototypes [(string) template.Attribute ("identifier") ?? column.Identifier] = () => new Nib (owner).LoadOne (template) as NSView;
							}
						}
					break;
				case NSTabView tabs:
					var items = e.Element ("tabViewItems");
					if (items != null)
						foreach (var i in items.Elements ())
							if (Create (i) is NSTabViewItem item)
								tabs.Add (item);
					break;
				}
			}

			void FillTableColumn (NSTableColumn c, XElement e)
			{
				c.Identifier = (string) e.Attribute ("identifier") ?? "";
				if (e.Attribute ("width") != null)
					c.Width = (nfloat) Double (e, "width");
				var header = e.Elements ().FirstOrDefault (x => (string) x.Attribute ("key") == "headerCell");
				if (header?.Attribute ("title") != null)
					c.Title = (string) header.Attribute ("title");
			}

			void FillTabViewItem (NSTabViewItem t, XElement e)
			{
				t.Label = (string) e.Attribute ("label") ?? "";
				if (e.Attribute ("identifier") != null)
					t.Identifier = new NSString ((string) e.Attribute ("identifier"));
				var view = e.Elements ().FirstOrDefault (x => (string) x.Attribute ("key") == "view");
				if (view != null && Create (view) is NSView tv)
					t.View = tv;
			}

			void FillMenu (NSMenu m, XElement e)
			{
				if (e.Attribute ("title") != null)
					m.Title = (string) e.Attribute ("title");
				var items = e.Element ("items");
				if (items != null)
					foreach (var i in items.Elements ())
						if (Create (i) is NSMenuItem item)
							m.AddItem (item);
			}

			void FillMenuItem (NSMenuItem i, XElement e)
			{
				if (Yes (e, "isSeparatorItem"))
					i.MakeSeparator ();
				if (e.Attribute ("title") != null)
					i.Title = (string) e.Attribute ("title");
				if (e.Attribute ("tag") != null)
					i.Tag = Int (e, "tag");
				if (e.Attribute ("identifier") != null)
					i.Identifier = (string) e.Attribute ("identifier");
				if (e.Attribute ("keyEquivalent") != null)
					i.KeyEquivalent = (string) e.Attribute ("keyEquivalent");
				if ((string) e.Attribute ("state") == "on")
					i.State = NSCellStateValue.On;
				if (Yes (e, "hidden"))
					i.Hidden = true;
				if ((string) e.Attribute ("enabled") == "NO")
					i.Enabled = false;
				var sub = e.Elements ("menu").FirstOrDefault (x => (string) x.Attribute ("key") == "submenu");
				if (sub != null && Create (sub) is NSMenu submenu)
					i.Submenu = submenu;
			}

			void Connect (object source, XElement c)
			{
				switch (c.Name.LocalName) {
				case "outlet":
					var name = (string) c.Attribute ("property");
					var dest = Lookup ((string) c.Attribute ("destination"));
					SetOutlet (source, name, dest);
					break;
				case "action":
					var selector = new Selector ((string) c.Attribute ("selector"));
					var targetId = (string) c.Attribute ("target");
					var target = targetId == null ? null : Lookup (targetId) as NSObject;
					switch (source) {
					case NSControl control: control.Target = target; control.Action = selector; break;
					case NSMenuItem item: item.Target = target; item.Action = selector; break;
					default: throw new InvalidOperationException ($"An action '{selector.Name}' is connected from a {source.GetType ().Name}, which sends none.");
					}
					break;
				}
			}

			object Lookup (string id)
			{
				if (id == null || !objects.TryGetValue (id, out var o))
					throw new InvalidOperationException ($"The nib connects to an object '{id}' it does not hold.");
				return o;
			}

			// The outlet is the property exported under its name, or else the property of that name (first letter either case).
			static void SetOutlet (object source, string name, object value)
			{
				PropertyInfo found = null;
				for (var t = source.GetType (); t != null && found == null; t = t.BaseType)
					found = t.GetProperties (Members).FirstOrDefault (p => p.GetCustomAttribute<ExportAttribute> (false)?.Selector == name);
				var pascal = name.Length > 0 ? char.ToUpperInvariant (name [0]) + name.Substring (1) : name;
				for (var t = source.GetType (); t != null && found == null; t = t.BaseType)
					found = t.GetProperties (Members).FirstOrDefault (p => p.Name == name && p.CanWrite)
						?? t.GetProperties (Members).FirstOrDefault (p => p.Name == pascal && p.CanWrite);
				if (found == null || !found.CanWrite)
					throw new InvalidOperationException ($"[{source.GetType ().Name} setValue:forUndefinedKey:]: this class is not key value coding-compliant for the key {name}.");
				if (value != null && !found.PropertyType.IsInstanceOfType (value))
					throw new InvalidOperationException ($"The outlet '{name}' of {source.GetType ().Name} is a {found.PropertyType.Name}; the nib gives a {value.GetType ().Name}.");
				found.SetValue (source, value);
			}

			static void Awake (object o)
			{
				for (var t = o.GetType (); t != null; t = t.BaseType) {
					var m = t.GetMethod ("AwakeFromNib", Members, null, Type.EmptyTypes, null);
					if (m != null) {
						m.Invoke (o, null);
						return;
					}
				}
			}
		}

		static Type FindStandard (string element)
		{
			var name = classNames.TryGetValue (element, out var n) ? n : "AppKit.NS" + char.ToUpperInvariant (element [0]) + element.Substring (1);
			return typeof (NibLoader).Assembly.GetType (name);
		}

		// A class named in the nib: the type registered under that name in the loaded assemblies, else the type so named.
		static Type FindRegistered (string name)
		{
			lock (registered) {
				if (registered.TryGetValue (name, out var known))
					return known;
				Type found = null, byName = null;
				foreach (var asm in AppDomain.CurrentDomain.GetAssemblies ()) {
					if (asm.IsDynamic)
						continue;
					Type [] types;
					try {
						types = asm.GetTypes ();
					} catch (ReflectionTypeLoadException ex) {
						types = ex.Types.Where (t => t != null).ToArray ();
					}
					foreach (var t in types) {
						var reg = t.GetCustomAttribute<RegisterAttribute> (false);
						if (reg != null && reg.Name == name) {
							found = t;
							break;
						}
						if (byName == null && t.Name == name && typeof (NSObject).IsAssignableFrom (t))
							byName = t;
					}
					if (found != null)
						break;
				}
				found ??= byName;
				registered [name] = found;
				return found;
			}
		}

		static bool Yes (XElement e, string attribute) => (string) e.Attribute (attribute) == "YES";
		static nint Int (XElement e, string attribute) => (nint) long.Parse ((string) e.Attribute (attribute), CultureInfo.InvariantCulture);
		static double Double (XElement e, string attribute) => double.Parse ((string) e.Attribute (attribute), CultureInfo.InvariantCulture);

		static CGRect? Rect (XElement e, string key)
		{
			var r = e.Elements ("rect").FirstOrDefault (x => (string) x.Attribute ("key") == key);
			if (r == null)
				return null;
			double D (string a) => r.Attribute (a) == null ? 0 : double.Parse ((string) r.Attribute (a), CultureInfo.InvariantCulture);
			return new CGRect (D ("x"), D ("y"), D ("width"), D ("height"));
		}

		// <font key="font" metaFont="system" size="13"/> or <font key="font" name="Helvetica" size="12"/>.
		static NSFont Font (XElement f)
		{
			var size = f.Attribute ("size") == null ? NSFont.SystemFontSize : (nfloat) Double (f, "size");
			var name = (string) f.Attribute ("name");
			if (name != null)
				return NSFont.FromFontName (name, size) ?? NSFont.SystemFontOfSize (size);
			var meta = (string) f.Attribute ("metaFont") ?? "system";
			if (meta.StartsWith ("small"))
				size = f.Attribute ("size") == null ? NSFont.SmallSystemFontSize : size;
			return meta.IndexOf ("Bold", StringComparison.OrdinalIgnoreCase) >= 0 ? NSFont.BoldSystemFontOfSize (size) : NSFont.SystemFontOfSize (size);
		}

		static CGSize? Size (XElement e, string key)
		{
			var s = e.Elements ("size").FirstOrDefault (x => (string) x.Attribute ("key") == key);
			if (s == null)
				return null;
			return new CGSize (double.Parse ((string) s.Attribute ("width"), CultureInfo.InvariantCulture), double.Parse ((string) s.Attribute ("height"), CultureInfo.InvariantCulture));
		}
	}
}
