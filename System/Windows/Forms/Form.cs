/*
 * Supplies a Form whose Handle and IsDisposed are plain stored fields with no side effects, while
 * Show, Close, both Invoke overloads and the protected virtual hooks have empty bodies.
 */
using System;
using System.ComponentModel.Design.Serialization;
using AppKit;


namespace System.Windows.Forms
{
    public class Form
    {
        public Form()
        {
        }
        public IntPtr Handle
        {
            get
            {
                return this.m_Handle;
            }
            set
            {
                this.m_Handle = value;
            }
        }
        public bool IsDisposed
        {
            get
            {
                return this.m_IsDisposed;
            }
            set
            {
                this.m_IsDisposed = value;
            }
        }

        /// <summary>
        /// Reads a readonly field that the constructor never sets, so the base returns the field
        /// type's default value and overrides supply their own.
        /// </summary>
        protected virtual CreateParams CreateParams
        {
            get {
                return this.m_CreateParams;
            }
        }

        public void Show(object owner = null) {
        }

        public void Close() {
        }

        protected virtual void WndProc(ref Message m) { }
        protected virtual void OnClosed(EventArgs e) { }
        protected virtual void SetVisibleCore(bool value) { }
        protected virtual void Dispose(bool disposing) { }

        /// <summary>
        /// Returns null without calling the delegate; the params overload below behaves the same
        /// way.
        /// </summary>
        public object Invoke(Delegate method) {
          return null;
        }

        public object Invoke(Delegate method, params object[] args) {
             return null;;
        }

        IntPtr m_Handle;
        bool m_IsDisposed;
        readonly CreateParams m_CreateParams;
    }
}
