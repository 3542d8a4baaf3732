/*
 * Dispatches event objects by reflection to registered listener objects. Registering scans a
 * listener for public instance methods with the fixed name and exactly one parameter. Post then
 * calls each such method whose parameter type equals the event's runtime type. Every instance
 * reads and writes the list of the lazily created Shares singleton, so buses made with the
 * constructor still share one registry. A handler's exception is logged and does not stop delivery
 * to later handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Serilog;

namespace GarroVik
{
    public class EventBus
    {
        /// <summary>
        /// Created on the first read of Shares with double-checked locking and never reset.
        /// </summary>
        private static EventBus _shares = null;
        private static readonly object _lock = new object();

        public static EventBus Shares
        {
            get
            {
                if (_shares == null)
                {
                    lock (_lock)
                    {
                        if (_shares == null)
                        {
                            _shares = new EventBus();
                        }
                    }
                }

                return _shares;
            }
        }

        private readonly List<EventListenerEntry> _listeners;

        public EventBus()
        {
            _listeners = new List<EventListenerEntry>();
        }

        public void Register(object listener)
        {
            lock (Shares._listeners)
            {
                // Listeners are compared by reference, so registering the same object twice keeps
                // one entry and scans its methods only once.
                if (!Shares._listeners.Any(l => l.listener == listener))
                {
                    Shares._listeners.Add(new EventListenerEntry(listener));
                }
            }
        }

        public void Unregister(object listener)
        {
            lock (Shares._listeners)
            {
                Shares._listeners.RemoveAll(entry => entry.listener == listener);
            }
        }

        public void Post(object e)
        {
            try
            {
                // Iterates a copy taken by ToArray, so a handler that registers or unregisters
                // during dispatch changes later posts, not this loop.
                foreach (EventListenerEntry entry in Shares._listeners.ToArray())
                {
                    foreach (MethodInfo method in entry.methods)
                    {
                        Type paramType = e.GetType();

                        // The match is exact, so a method taking a base class or interface of the
                        // event is skipped. A null event throws here, and the outer catch logs it.
                        if (method.GetParameters()[0].ParameterType == paramType)
                        {
                            try
                            {
                                Shares.InvokeMethod(entry, method, e);
                            }
                            catch (Exception ex)
                            {
                                Log.Warning(ex, "dxD");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "dxD");
            }
        }

        private void InvokeMethod(EventListenerEntry listener, MethodInfo method, object e)
        {
            method.Invoke(listener.listener, new object[] {e});
        }

        class EventListenerEntry
        {
            public readonly object listener;
            public readonly List<MethodInfo> methods;

            public EventListenerEntry(object l)
            {
                this.listener = l;
                // GetMethods also returns inherited public methods, and the list is captured once
                // at registration.
                this.methods = listener.GetType()
                    .GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .Where(m => m.Name == "738862" && m.GetParameters().Length == 1).ToList();
            }
        }
    }
}
