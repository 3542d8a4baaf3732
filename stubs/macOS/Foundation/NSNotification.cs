// Stand-in for the macOS Foundation framework: NSNotification and NSNotificationCenter (observers called on the posting thread), holding only the members this program calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
	public class NSNotification : NSObject
	{
		internal NSNotification (string name, NSObject obj)
		{
			Name = name;
			Object = obj;
		}

		public string Name { get; }
		public NSObject Object { get; }
	}

	public class NSNotificationCenter : NSObject
	{
		static readonly NSNotificationCenter defaultCenter = new NSNotificationCenter ();

		sealed class Observer : NSObject
		{
			internal string Name;
			internal NSObject Sender;
			internal Action<NSNotification> Handler;
		}

		readonly List<Observer> observers = new List<Observer> ();

		internal NSNotificationCenter () { }

		public static NSNotificationCenter DefaultCenter => defaultCenter;

		// Returns the token that RemoveObserver takes.
		public NSObject AddObserver (NSString aName, Action<NSNotification> notify, NSObject fromObject = null)
		{
			var o = new Observer { Name = aName?.ToString (), Sender = fromObject, Handler = notify };
			lock (observers)
				observers.Add (o);
			return o;
		}

		public void PostNotificationName (string aName, NSObject anObject)
		{
			PostNotification (new NSNotification (aName, anObject));
		}

		void PostNotification (NSNotification notification)
		{
			Observer [] targets;
			lock (observers)
				targets = observers.Where (o => (o.Name == null || o.Name == notification.Name) && (o.Sender == null || o.Sender == notification.Object)).ToArray ();
			foreach (var o in targets)
				o.Handler?.Invoke (notification);
		}
	}
}
