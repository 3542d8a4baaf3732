/*
 * Acts as an NSTextView delegate that attaches itself in its constructor and turns text view
 * callbacks into events. Return raises InsertNewLine, edits raise TxtDidChange and link clicks
 * raise CustomLinkAction. A typing-attribute change sets a flag that suppresses the next
 * TxtDidChange. Selection changes, the Escape command and context menus are gated by boolean
 * properties.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using Serilog;


namespace GarroVik
{
	public class TBTextViewDelegate: NSTextViewDelegate
	{
        public GetCustomeMenusHandler GetCustomeMenus;
        public event EventHandler<CustomLinkActionEventArgs> CustomLinkAction;

        public event EventHandler TxtDidChange;

        public event EventHandler InsertNewLine;

        /// <summary>
        /// Set by DidChangeTypingAttributes and cleared by the next TextDidChange, which then skips
        /// raising TxtDidChange once.
        /// </summary>
        bool _isChangeTyping = false;

        /// <summary>
        /// When true, typing-attribute changes stop suppressing the following TxtDidChange.
        /// </summary>
        public bool AllowsNotReturn { get; set; }

        public bool DisableEscComplete { get; set; }

        public bool AllowsChangeSelection { get; set; } = true;

        public bool AllowMenus { get; set; } = true;

        public List<AttributeNode> AttributeNodes { get; set; }

        /// <summary>
        /// Registers itself as the text view's delegate, so the caller only needs to keep this
        /// object alive.
        /// </summary>
        public TBTextViewDelegate(NSTextView textView, bool allowsChangeSelection = true)
        {
            textView.Delegate = this;
            AllowsChangeSelection = allowsChangeSelection;
        }

        public TBTextViewDelegate(NSTextView textView, EventHandler txtDidChange, bool allowsChangeSelection)
        {
            textView.Delegate = this;
            TxtDidChange = txtDidChange;
            AllowsChangeSelection = allowsChangeSelection;
        }

        /// <summary>
        /// For Return, InsertNewLine is raised and true stops the text view inserting a newline.
        /// For Escape, the result is DisableEscComplete, so true blocks the default cancel
        /// handling. Other commands fall back to the default.
        /// </summary>
        public override bool DoCommandBySelector(NSTextView textView, Selector commandSelector)
        {
            switch (commandSelector.Name)
            {
                case "insertNewline:":
                    InsertNewLine?.Invoke(textView, EventArgs.Empty);
                    return true;
                case "cancelOperation:":
                    return DisableEscComplete;
            }

            return false;
        }

        public override void DidChangeTypingAttributes(NSNotification notification)
        {
            if (!AllowsNotReturn)
            {               
                _isChangeTyping = true;
            }
        }

        /// <summary>
        /// When disallowed, every selection change collapses to an empty range at position 0, which
        /// pins the caret to the start.
        /// </summary>
        public override NSRange WillChangeSelection(NSTextView textView, NSRange oldSelectedCharRange, NSRange newSelectedCharRange)
        {
            if (AllowsChangeSelection)
            {
                return newSelectedCharRange;
            }
            else
            {
                return new NSRange(0, 0);
            }
        }
 
        public override void TextDidChange(NSNotification notification)
        {
            try
            {
                var textView = notification.Object as NSTextView;
                if(textView != null)
                {
                    // The sender passed to TxtDidChange is the window's current event, not the
                    // text view; a failure here is logged rather than thrown.
                    var evt = textView.Window.CurrentEvent();

                    if (!_isChangeTyping)
                    {
                        TxtDidChange?.Invoke(evt, EventArgs.Empty);
                    }
                    else
                    {
                        _isChangeTyping = false;
                    }
                }
            }
            catch(Exception e)
            {
                Log.Warning(e, "tbTextView.TBTextViewDelegate.TextDidChange");
            }
        }

        /// <summary>
        /// With AttributeNodes set, the link text is compared with the Key and then the Value of
        /// each node whose Key is not empty. Only the first match is raised, together with the
        /// character index. No match raises nothing but still returns true, which suppresses
        /// default link handling whenever a handler exists.
        /// </summary>
        public override bool LinkClicked(NSTextView textView, NSObject link, nuint charIndex)
        {

            if (CustomLinkAction != null)
            {
                if (AttributeNodes != null)
                {
                    var l = link.ToString();
                    foreach (var node in this.AttributeNodes)
                    {
                        if (node.Key.IsNotEmpty())
                        {
                            if (node.Key.Compare(l) || node.Value.Compare(l))
                            {
                                this.CustomLinkAction(this, new CustomLinkActionEventArgs() { CellNode = node, ChatIndex = charIndex });
                                break;
                            }
                        }
                    }
                }
                else
                {
                    CustomLinkAction(this, new CustomLinkActionEventArgs() { Link = link.ToString() });
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Returning null shows no menu, so the default menu appears only when menus are allowed
        /// and no link handler is attached.
        /// </summary>
        public override NSMenu MenuForEvent(NSTextView view, NSMenu menu, NSEvent theEvent, nuint charIndex)
        {

            if (!AllowMenus)
            {
                return null;
            }

            if (CustomLinkAction == null)
            {
                return menu;
            }
            else
            {

                return null;
            }
        }
	}

    public class CustomLinkActionEventArgs: EventArgs
    {
        public AttributeNode CellNode { get; set; }

        public CGRect CellFrame { get; set; }

        public nuint ChatIndex { get; set; }

        public string Link { get; set; }

        /// <summary>
        /// Link starts non-null, so handlers may read it directly when only CellNode was set.
        /// </summary>
        public CustomLinkActionEventArgs()
        {
            Link = "";
            CellNode = null;
        }
    }
}
