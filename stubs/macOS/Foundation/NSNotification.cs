// Stand-in for the macOS Foundation framework: NSNotification and NSNotificationCenter (observers called on the posting thread), holding only the members this program calls.
using System;
using System.Collections.Generic;
using System.Linq;
using ObjCRuntime;

namespace Foundation
{
	public class NSNotification : NSObject
	{
		internal NSNotification (string name, NSObject obj, NSDictionary userInfo)
		{
			Name = name;
			Object = obj;
			UserInfo = userInfo;
		}

		public static NSNotification FromName (string name, NSObject obj = null, NSDictionary userInfo = null) => new NSNotification (name, obj, userInfo);

		public string Name { get; }
		public NSObject Object { get; }
		public NSDictionary UserInfo { get; }
	}

	public class NSNotificationCenter : NSObject
	{
		static readonly NSNotificationCenter defaultCenter = new NSNotificationCenter ();

		sealed class Observer : NSObject
		{
			internal string Name;
			internal NSObject Sender;
			internal Action<NSNotification> Handler;
			internal NSObject Owner;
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

		public void AddObserver (NSObject observer, Selector aSelector, NSString aName, NSObject anObject)
		{
			var o = new Observer { Name = aName?.ToString (), Sender = anObject, Handler = n => aSelector.Send (observer, n), Owner = observer };
			lock (observers)
				observers.Add (o);
		}

		public void RemoveObserver (NSObject observer)
		{
			lock (observers)
				observers.RemoveAll (o => o == observer || (o.Owner != null && o.Owner == observer));
		}

		public void PostNotificationName (string aName, NSObject anObject, NSDictionary aUserInfo = null)
		{
			PostNotification (new NSNotification (aName, anObject, aUserInfo));
		}

		public void PostNotification (NSNotification notification)
		{
			Observer [] targets;
			lock (observers)
				targets = observers.Where (o => (o.Name == null || o.Name == notification.Name) && (o.Sender == null || o.Sender == notification.Object)).ToArray ();
			foreach (var o in targets)
				o.Handler?.Invoke (notification);
		}
	}
}
