/*
 * A WebKit UI delegate together with plain event-argument classes whose values are passed through
 * their constructors. The delegate returns the calling web view whenever WebKit asks for a new
 * one, and supplies no context-menu items.
 */
using System;
using AppKit;
using Foundation;
using WebKit;
using CoreGraphics;

namespace GarroVik
{
    public class tbUIWebViewDelegate : WebUIDelegate
    {
        public tbUIWebViewDelegate() : base()
        {

        }
        /// <summary>
        /// Hands back the requesting view itself, so no separate web view is created for the
        /// request.
        /// </summary>
        public override WebView UICreateWebView(WebView sender, NSUrlRequest request)
        {
            return sender;
        }

        /// <summary>
        /// Returns null in place of the default items, so WebKit is given no menu entries to show.
        /// </summary>
        public override NSMenuItem[] UIGetContextMenuItems(WebView sender, NSDictionary forElement, NSMenuItem[] defaultMenuItems)
        {
            return null;
        }

        public bool Jailbreaked
        {
            get
            {
                return true;
            }
        }
    }

    /// <summary>
    /// IsInit and Module are both set by the constructor.
    /// </summary>
    public class PageLoadedEventArgs
    {
        public bool IsInit
        {
            get;set; 
        }
        public PageLoadedEventArgs(bool isInit, string module)
        {
            IsInit = isInit;
            Module = module;
        }

        public string Module { get; set; }
    }

    public class FileActionEventArgs
    {
        public WebFileAction Action { get; set; }
        /// <summary>
        /// Constructor order is id, action, prompt, whereas TextActionEventArgs takes content
        /// before prompt.
        /// </summary>
        public FileActionEventArgs(string id, WebFileAction action, string prompt)
        {
            Identifer = id;
            Action = action;
            Prompt = prompt;
        }

        public string Prompt { get; set; }
        public string Identifer { get; set; }
    }

    public class SendEmailEventArgs
    {
        public SendEmailEventArgs(string email, string subject, string content)
        {
            Email = email;
            Subject = subject;
            Content = content;
        }

        public string Email { get; set; }
        public string Subject { get; set; }
        public string Content { get; set; }
    }

    public class TextActionEventArgs
    {
        public WebTextAction Action
        {
            get;
            set;
        }
        public string Prompt { get; set; }
        public string Identifer { get; set; }

        public string Content { get; set; }

        public TextActionEventArgs(string id, WebTextAction action, string content, string prompt)
        {
            Identifer = id;
            Action = action;
            Content = content;
            Prompt = prompt;
        }
    }

    public class AskMessageActionEventArgs
    {
        public WebAskMessageAction Action
        {
            get;
            set;
        }
        public int Count { get; set; }
        public string Prompt { get; set; }
        public long IntervalSpan { get; set; }

        /// <summary>
        /// Constructor order is action, interval, count, prompt, which differs from the property
        /// declaration order.
        /// </summary>
        public AskMessageActionEventArgs(WebAskMessageAction action, long intspan, int count, string prompt)
        {
            Action = action;
            IntervalSpan = intspan;
            Count = count;
            Prompt = prompt;
        }
    }

    /// <summary>
    /// Adds no members, so it differs from its base only as a distinct type carrying the same four
    /// values.
    /// </summary>
    public class AskFileUploadActionEventArgs : AskMessageActionEventArgs
    {
        public AskFileUploadActionEventArgs(WebAskMessageAction action, long intspan, int count, string prompt)
            : base(action, intspan, count, prompt)
        {

        }

    }

}
