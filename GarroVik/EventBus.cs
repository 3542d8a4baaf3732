/*
 * Runs one shared publish/subscribe bus. Register scans a listener for public instance methods
 * named OnEvent that take one parameter. Post calls each such method whose parameter type exactly
 * equals the event's runtime type. All reads and writes of the listener list lock that list.
 * Handlers run synchronously on the posting thread while the lock is held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SeldeVia;

namespace GarroVik
{
    public class EventBus
    {
        //Singleton begin
        static EventBus _instance = null;
        static object _locker = new object();
        
        public static EventBus Shares
        {
            get
            {
                // The instance is created inside the lock after a second null check.
                if (_instance == null)
                {
                    lock (_locker)
                    {
                        if (_instance == null)
                            _instance = new EventBus();
                    }
                }
                return _instance;
            }
        }
        //Singleton end

        //工程中所有event监听者的容器
        private readonly List<EventListener> listeners = new List<EventListener>();

        /// <summary>
        /// Listeners are matched by reference, so registering the same object twice keeps one
        /// entry. Its methods are captured once, at registration.
        /// </summary>
        public void Register(object listener)
        {
            lock (Shares.listeners)
            {
                if (!Shares.listeners.Any(l => l.Listener == listener))
                {
                    Shares.listeners.Add(new EventListener(listener));
                }
            }
        }

        public void Unregister(object listener)
        {
            lock (Shares.listeners)
            {
                // Removes every entry for that reference; an object that was never registered
                // leaves the list unchanged.
                Shares.listeners.RemoveAll(entry => entry.Listener == listener);
            }
        }

        public void Post(object e)
        {
            try
            {
                lock (Shares.listeners)
                {
                    // The ToArray snapshot keeps the loop valid if a handler registers or
                    // unregisters. The lock is re-entrant on the same thread, so such a call goes
                    // through. Types must match exactly, so an event of a derived type never
                    // reaches a handler declared for its base type. A null event throws at GetType
                    // once any method is checked; the outer catch logs it.
                    foreach (EventListener eventListener in Shares.listeners.ToArray())
                        foreach (MethodInfo method in eventListener.Methods)
                            if (method.GetParameters()[0].ParameterType == e.GetType())
                            {
                                // An exception from one handler is logged; the remaining handlers
                                // still receive the event.
                                try
                                {
                                    // A handler's exception reaches the catch wrapped in
                                    // TargetInvocationException by MethodInfo.Invoke.
                                    Shares.invoke(eventListener, method, e);
                                }
                                catch (Exception ex)
                                {
                                    Log.Warning(ex, "Post");
                                }
                            }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Post");
                return;
            }
        }

        //监听的类型.
        private class EventListener
        {
            public readonly object Listener;
            /// <summary>
            /// Includes inherited public OnEvent overloads, since GetMethods with Public and
            /// Instance returns them.
            /// </summary>
            public readonly List<MethodInfo> Methods;

            public EventListener(object listener)
            {
                Listener = listener;
                Methods = listener
                    .GetType()
                    .GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .Where(m => m.Name == "OnEvent" && m.GetParameters().Length == 1)
                    .ToList();
            }
        }

        //触发监听者的OnEvent方法.
        private void invoke(EventListener listener, MethodInfo method, object e)
        {
            // Runs the handler inline on the calling thread; the delegate does not defer or queue
            // it.
            Action action = () =>
                {
                    method.Invoke(listener.Listener, new object[] { e });
                };
            action();
        }

    }
}
