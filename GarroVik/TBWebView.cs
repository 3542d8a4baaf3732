/*
 * Hosts a WebKit WebView page and bridges it to native code in both directions. On creation the
 * view registers itself on the page's window script object as TBWebView.
 * IsSelectorExcludedFromWebScript exposes only SendMessage: to script. Script passes SendMessage a
 * JSON string whose action field picks one of the public events, which is raised with fields read
 * from that JSON. Native code calls into the page through CallWebScriptMethod, as renderView does
 * with the view size after each resize when AllowsRenderView is set. Hit testing and drag and drop
 * can also be handed to subscribers.
 */
using System;
using JavaScriptCore;
using WebKit;
using AppKit;
using Foundation;
using ObjCRuntime;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using CoreGraphics;

namespace GarroVik
{
	/// <summary>
	/// Registers the class with the Objective-C runtime under this name so a nib can create it;
	/// that path goes through the IntPtr constructor.
	/// </summary>
	[Register("TBWebView")]
	public class TBWebView : WebView
	{
        /// <summary>
        /// HitTest asks this handler first; a null return falls back to WebView's own hit testing.
        /// </summary>
        public event HitTestDelegate HitTestHandler;
        /// <summary>
        /// When set, this handler decides the drag operation in DraggingUpdated; otherwise
        /// PerformDragEventhandler decides between Copy and None.
        /// </summary>
        public event DragOperationEventHandler DraggingOperation;
        
        public event EventHandler ClearEmailEventHandler;
        public event SendEmailDelegate SendEmailEventHandler;
        public event FileActionDelegate FileActionEventHandler;
        public event TextActionDelegate TextActionEventHandler;
        public event AskContactDelegate AskContactEventHandler;
        public event AskMessageDelegate AskMessageEventHandler;
        public event AskFileUploadDelegate AskFileUploadEventHandler;
        public event TriggerSMSDelegate TriggerSMSEventHandler;
        public event JsonDelegate GetSelectionEventHandler;
        public event ShowSendSMSItemDelegate ShowSendSMSItemEventHandler;
        public event AddRecipientDelegate AddRecipientEventHandler;
        public event ClearAllDelegate ClearAllEventHandler;
        /// <summary>
        /// Raised with the NSDraggingInfo as sender when a drop is performed. Subscribing also
        /// makes drags show Copy while DraggingOperation is unset.
        /// </summary>
        public event EventHandler PerformDragEventhandler;
        public event TriggerNavigatingDelegate TriggerNavigatingEventHandler;
        public event TriggerPageLoadedDelegate TriggerPageLoadedEventHandler;
        public event JsonDelegate GetSelectDelFilesEventHandler;
        public event JsonDelegate GetSelectDelSMSsEventHandler;
        public event JsonDelegate FireFeedbackHandler;
        public event JsonDelegate SMSActionHandler;
        public event JsonDelegate TriggerNotificationDisturbHandler;
        public event TriggerActiveDelegate TriggerActiveHandler;
        public event DialogActionDelegate DialogActionHandler;
        public event TriggerActiveDelegate NonRootActiveHandler;
        public event JsonDelegate AskMessageSearchHandler;
        public event JsonDelegate ClipboardActionHandler;

        public delegate NSDragOperation DragOperationEventHandler(NSDraggingInfo sender);

        #region Constructors

        /// <summary>
        /// False by default; when true, every subview resize pushes the new frame size to the page.
        /// </summary>
        public bool AllowsRenderView { get; set; }

        public TBWebView()
        {
            InitWhenCreate();
        }
        
        /// <summary>
        /// Returning true lets a mouse-down on this view start dragging the window.
        /// </summary>
        public override bool MouseDownCanMoveWindow
        {
            get { return true; }
        }

		// Called when created from unmanaged code
		public TBWebView(IntPtr handle) : base(handle)
        {
            // Views created from a nib get the same UI delegate and script binding as views built
            // in code.
            InitWhenCreate();
		}

        public void InitWhenCreate()
        {
            // A new TBWebUIDelegate is assigned on every call, replacing any UIDelegate set
            // earlier.
            this.UIDelegate = new TBWebUIDelegate();

            var js = this.WindowScriptObject;
            // Publishes this object on the page's window script object under the key TBWebView;
            // page script reaches SendMessage through it.
            js.SetValueForKey(this, (NSString)"TBWebView");
        }

        public override void ResizeSubviewsWithOldSize(CGSize oldSize)
        {
            base.ResizeSubviewsWithOldSize(oldSize);
            // The base layout runs first, so Frame already holds the new size when it is sent.
            if (AllowsRenderView)
                renderView();
        }

        private void renderView()
        {
            try
            {
                // For example, an 800 by 600 frame yields a height of 600 and a width of 800, sent
                // as JSON text.
                var json = new JObject {
                    { "height", (float)Frame.Height },
                    { "width", (float)Frame.Width }
                };

                // The page's PC_API function receives the command name first and the JSON text
                // second.
                CallWebScriptMethod("PC_API", new NSObject[] {
                    new NSString("Common_renderView"),
                    new NSString(json.ToString ()),
                });

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TBWebView.renderView");
            }
        }

        [Export("isSelectorExcludedFromWebScript:")]
        public static bool IsSelectorExcludedFromWebScript(Selector aSelector)
        {
            // WebKit asks this once per selector. Returning false only for SendMessage: keeps
            // every other method of this class hidden from script.
            if (aSelector.Name == "SendMessage:")
            {
                return false;
            }

            return true;
        }

        [Export("SendMessage:")]
        public void SendMessage(NSString message)
        {
            try
            {
                // The cast throws when the text is a JSON array or another non-object. That
                // exception is caught below and logged, and no event is raised.
                var info = (JObject)JsonConvert.DeserializeObject(message);
                if (info != null)
                {
                    // If action or any field read below is missing, ToObject is called on null and
                    // throws; the catch below logs it. Unknown actions fall through the switch and
                    // do nothing.
                    var action = info["action"].ToObject<string>();

                    switch (action)
                    {
                        case "dialogAction":
                            DialogActionOperate(info);
                            break;
                        case "sendFeedback":
                        case "triggerWebviewResize":
                        case "feedbackFileAction":
                            FireFeedbackAction(info);
                            break;
                        case "emailFileAction":
                        case "fileAction":
                            {
                                // The emailFileAction and fileAction messages share this path. An
                                // enum cast accepts any integer, so the operation value is passed
                                // on even if no WebFileAction member matches.
                                var args = new FileActionEventArgs(info["id"].ToObject<string>(), (WebFileAction)info["operation"].ToObject<int>(), string.Empty);
                                FileActionOperate(args);
                            }
                            break;
                        case "textAction":
                            {
                                var args = new TextActionEventArgs(info["id"].ToObject<string>(), (WebTextAction)info["operation"].ToObject<int>(),
                                    info["content"].ToObject<string> (), string.Empty);
                                TextActionOperate(args);
                            }
                            break;
                        case "askMessageData":
                            {
                                // order is cast to WebAskMessageAction, time is read as a long and
                                // count as an int. askFileUploadData below reads the same three
                                // fields with the same enum.
                                var args = new AskMessageActionEventArgs((WebAskMessageAction)info["order"].ToObject<int>(), info["time"].ToObject<long>(),
                                    info["count"].ToObject<int>(), string.Empty);
                                AskMessageOperate(args);
                            }
                            break;
                        case "askContactData":
                            AskContactOperate();
                            break;
                        case "askFileUploadData":
                            {
                                var args = new AskFileUploadActionEventArgs((WebAskMessageAction)info["order"].ToObject<int>(), info["time"].ToObject<long>(),
                                    info["count"].ToObject<int>(), string.Empty);
                                AskFileUploadOperate(args);
                            }
                            break;
                        case "triggerSMSAction":
                            TriggerSMSOperate(info["phone"].ToObject<string>());
                            break;
                        case "getSelectContacts":
                            GetSelectionOperate(info["data"]);
                            break;
                        case "showSendSMSItem":
                            // These two pass an empty string, not any field from the message.
                            ShowSendSMSItemOperate(string.Empty);
                            break;
                        case "addRecipient":
                            AddRecipientOperate(string.Empty);
                            break;
                        case "clearAll":
                            ClearAllOperate();
                            break;
                        case "smsAction":
                            SMSActionHandler?.Invoke(info);
                            break;
                        case "triggerNavigating":
                            TriggerNavigatingOperate(info["url"].ToObject<string>());
                            break;
                        case "triggerPageLoaded":
                            // The event fires only when module is present and non-null; isInit is
                            // then required as well.
                            if (info.Value<string>("module") != null)
                                TriggerPageLoadedOperate(new PageLoadedEventArgs(info["isInit"].ToObject<bool>(),
                                    info["module"].ToObject<string>()));
                            break;
                        case "getSelectDelFiles":
                            GetSelectDelFiles(info["data"]);
                            break;
                        case "getSelectDelSMSs":
                            GetSelectDelSMSs(info["data"]);
                            break;
                        // The notification-disturb, notification and friend actions all pass the
                        // whole JSON object to the same handler, which must tell them apart by the
                        // action field.
                        case "notificationDisturbSetting":
                            TriggerNotificationDisturb(info);
                            break;
                        case "appNotificationAction":    
                        case "notificationAction":
                            TriggerNotificationDisturb(info);
                            break;
                        case "friendAction":
                            TriggerNotificationDisturb(info);
                            break;
                        case "nonRootAction":
                            NonRootActiveOperate(info["operation"].ToObject<string>(), info);
                            break;
                        case "triggerActive":
                            TriggerActiveOperate(info["operation"].ToObject<string>(), info);
                            break;
                        case "triggerCropImage":
                            // Crop requests reuse TriggerActiveHandler with the fixed operation
                            // string "99" and only the data field.
                            TriggerActiveOperate("99", info["data"]);
                            break;
                        case "sendEmail":
                            // email, topic and content must all be present; otherwise the message
                            // is dropped by the catch.
                            var sendEmailEventArgs = new SendEmailEventArgs(info["email"].ToObject<string>(), info["topic"].ToObject<string>(),
                                info["content"].ToObject<string>());

                            SendEmailOperate(sendEmailEventArgs);
                            break;
                        case "clearEmailFile":
                            ClearEmailOperate();
                            break;
                        case "askMessageSearchData":
                            askMessageSearchData(info);
                            break;
                        case "clipboardAction":
                            clipboardAction(info);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Handlers run synchronously inside the try, so their exceptions also end up here.
                // Nothing is reported back to the page.
                Log.Warning(ex, "TBWebView.SendMessage");
            }
        }

        public void NonRootActiveOperate(string operation, JToken args) => NonRootActiveHandler?.Invoke(operation, args);

        void clipboardAction(JToken args) => ClipboardActionHandler?.Invoke(args);

        void askMessageSearchData(JToken args) => AskMessageSearchHandler?.Invoke(args);
        #endregion #Constructors

        #region NSView overrides
        public override NSView HitTest(CGPoint aPoint)
        {
            NSView responsibleView = null;

            if (HitTestHandler != null)
            {
                // With several subscribers, invoking the delegate returns only the last one's
                // result.
                responsibleView = HitTestHandler(aPoint);
            }

            if (responsibleView == null)
            {
                responsibleView = base.HitTest(aPoint);
            }

            return responsibleView;
        }

        public override NSDragOperation DraggingUpdated(NSDraggingInfo sender)
        {
            if (DraggingOperation != null)
            {
                return DraggingOperation(sender);
            }
            else
            {
                // None rejects the drag; Copy is offered only when a drop handler is subscribed.
                return PerformDragEventhandler == null ? NSDragOperation.None : NSDragOperation.Copy ;
            }
        }

        public override bool PerformDragOperation(NSDraggingInfo sender)
        {
            if (PerformDragEventhandler != null)
            {
                // Returning true tells AppKit the drop was accepted; the handler's own outcome is
                // not checked.
                PerformDragEventhandler(sender, EventArgs.Empty);
                return true;
            }
            return false;
        }
        #endregion #NSView overrides

        public void LoadRequest(string url)
        {
            // url is treated as a local file path through NSUrl.FromFilename. The request times
            // out after 60 seconds and follows the protocol's cache policy.
            var request = new NSMutableUrlRequest(NSUrl.FromFilename(url), NSUrlRequestCachePolicy.UseProtocolCachePolicy, 60);
            this.MainFrame.LoadRequest(request);
        }

        public void CallWebScriptMethod(string method, NSObject[] dataParams)
        {
            try
            {
                // The script's return value is discarded, and exceptions are logged instead of
                // reaching the caller.
                this.WindowScriptObject.CallWebScriptMethod(method, dataParams);
            }
            catch(Exception ex)
            {
                Log.Warning(ex, "CallWebScriptMethod");
            }
        }

        public void ClearEmailOperate()
        {
            // Each of these raising methods does nothing when no handler is subscribed.
            ClearEmailEventHandler?.Invoke(this, EventArgs.Empty);
        }

        public void SendEmailOperate(SendEmailEventArgs args)
        {
            SendEmailEventHandler?.Invoke(args);
        }
        public void FileActionOperate(FileActionEventArgs args)
        {
            FileActionEventHandler?.Invoke(args);
        }

        public void TextActionOperate(TextActionEventArgs args)
        {
            TextActionEventHandler?.Invoke(args);
        }

        public void DialogActionOperate(JToken args) => DialogActionHandler?.Invoke(args);

        public void AskContactOperate() => AskContactEventHandler?.Invoke();

        public void AskMessageOperate(AskMessageActionEventArgs args)
        {
            AskMessageEventHandler?.Invoke(args);
        }

        public void AskFileUploadOperate(AskFileUploadActionEventArgs args)
        {
            AskFileUploadEventHandler?.Invoke(args);
        }

        public void TriggerSMSOperate(string args)
        {
            TriggerSMSEventHandler?.Invoke(args);
        }

        public void GetSelectionOperate(JToken args)
        {
            GetSelectionEventHandler?.Invoke(args);
        }

        public void FireFeedbackAction(JToken args)
        {
            FireFeedbackHandler?.Invoke(args);
        }
        public void ShowSendSMSItemOperate(string args)
        {
            ShowSendSMSItemEventHandler?.Invoke(args);
        }

        public void AddRecipientOperate(string args)
        {
            AddRecipientEventHandler?.Invoke(args);
        }

        public void ClearAllOperate() => ClearAllEventHandler?.Invoke();

        public void TriggerNotificationDisturb(JToken args) => TriggerNotificationDisturbHandler?.Invoke(args);
        /// <summary>
        /// operation comes from the message's operation field, or is "99" for crop requests.
        /// </summary>
        public void TriggerActiveOperate(string operation, JToken args) => TriggerActiveHandler?.Invoke(operation, args);
        public void TriggerNavigatingOperate(string args) => TriggerNavigatingEventHandler?.Invoke(args);
        public void TriggerPageLoadedOperate(PageLoadedEventArgs args) => TriggerPageLoadedEventHandler?.Invoke(args);
        public void GetSelectDelFiles(JToken args) => GetSelectDelFilesEventHandler?.Invoke(args);
        public void GetSelectDelSMSs(JToken args) => GetSelectDelSMSsEventHandler?.Invoke(args);

        private void ReleaseDesignerOutlets()
        {
        }
    }
}
