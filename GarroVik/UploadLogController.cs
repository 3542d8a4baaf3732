using System;
using System.IO;
using SeldeVia;
using AppKit;
using Foundation;

namespace GarroVik
{
    [global::Foundation.Register("UploadLogController")]
    public class UploadLogController : NSWindowController
    {
        public UploadLogController(IntPtr handle)
          : base(handle)
        {
        }

        [global::Foundation.Export("initWithCoder:")]
        public UploadLogController(NSCoder coder)
          : base(coder)
        {
        }

        // Parameterless constructor that initializes the NSWindowController to use the "UploadLog" nib/window
        public UploadLogController()
          : base("UploadLog")
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            // Create a local autorelease pool to limit lifetime of transient native objects
            using (new NSAutoreleasePool())
            {
                // Configure window behavior
                ((NSWindow)this.Window).MovableByWindowBackground = true;       // allow dragging window by background
                ((NSWindow)this.Window).ReleasedWhenClosed = true;             // window will be released when closed

                // Hide standard window buttons (minimize, full screen, zoom)
                NSView_Extension.StandWindowButtonHide((NSWindow)this.Window, NSWindowButton.MiniaturizeButton, (EventHandler)null);
                // The full screen button is hidden as well, which SwitchDesktopController does not
                // do.
                NSView_Extension.StandWindowButtonHide((NSWindow)this.Window, NSWindowButton.FullScreenButton, (EventHandler)null);
                NSView_Extension.StandWindowButtonHide((NSWindow)this.Window, NSWindowButton.ZoomButton, (EventHandler)null);

                // Populate date/time fields from current time: yyyy/MM/dd and HH:mm
                ((NSControl)this.txtDate).StringValue = DateTime.Now.ToString("yyyy/MM/dd");
                ((NSControl)this.txtTime).StringValue = DateTime.Now.ToString("HH:mm");

                // Copy persisted values from config into UI controls
                ((NSControl)this.txtBugType).StringValue = AirConfig.Shares.BugType;
                ((NSControl)this.txtBugId).StringValue = AirConfig.Shares.BugID;

                // Assign system refresh image to refresh button
                this.btnRefresh.Image = NSImage.ImageNamed(NSImageName.RefreshTemplate);

                // Wire up button activation handlers for buttons in the UI
                ((NSControl)this.btnUpload).Activated += new EventHandler(this.btnUpload_Activated);
                ((NSControl)this.btnCreateToDesktop).Activated += new EventHandler(this.btnCreateToDesktop_Activated);
                ((NSControl)this.btnCloseWindow).Activated += new EventHandler(this.btnCloseWindow_Activated);
                ((NSView)this.btnCloseWindow).Hidden = true;
                ((NSControl)this.btnClearLogs).Activated += new EventHandler(this.btnClearLogs_Activated);
                ((NSControl)this.btnRefresh).Activated += new EventHandler(this.btnRefresh_Activated);
                ((NSControl)this.btnOpenLogFolder).Activated += new EventHandler(this.btnOpenLogFolder_Activated);

                // Clear status labels
                ((NSControl)this.lblLogFile).StringValue = "";
                ((NSControl)this.lblStatus).StringValue = "";
                ((NSControl)this.lblError).StringValue = "";

                // Set button titles
                this.btnCreateToDesktop.Title = "Create Logs Zip To Desktop";
                this.btnUpload.Title = "Upload Logs To JIRA";
                this.btnClearLogs.Title = "Clear All Logs";
                this.btnCloseWindow.Title = "Close Window";
            }
        }

        // Opens the logs folder in Finder (workspace)
        private void btnOpenLogFolder_Activated(object sender, EventArgs e)
        {
            // Opens the folder in Finder. Nothing is reported if it does not exist.
            NSWorkspace.SharedWorkspace.OpenFile(Folder.LogsFolder);
        }

        // Refreshes date/time fields with current values
        private void btnRefresh_Activated(object sender, EventArgs e)
        {
            ((NSControl)this.txtDate).StringValue = DateTime.Now.ToString("yyyy/MM/dd");
            ((NSControl)this.txtTime).StringValue = DateTime.Now.ToString("HH:mm");
        }

        // Clears log files folder and closes window
        private void btnClearLogs_Activated(object sender, EventArgs e)
        {
            // Closes the window straight away, so the "Clear All" label is never seen.
            FileHelper.DeleteLogFolder();
            ((NSControl)this.lblError).StringValue = "Clear All";
            ((NSWindow)this.Window).Close();
        }

        // Closes the upload log window without performing other actions
        private void btnCloseWindow_Activated(object sender, EventArgs e)
        {
            ((NSWindow)this.Window).Close();
        }

        // Create a zip of logs folder and move it to the Desktop
        private void btnCreateToDesktop_Activated(object sender, EventArgs e)
        {
            ((NSControl)this.btnCreateToDesktop).Enabled = false;
            // The button is disabled while zip runs synchronously, and finally enables it again on
            // every path.
            try
            {
                // clear previous errors
                ((NSControl)this.lblError).StringValue = "";

                // gather date/time input values
                string str1 = ((NSControl)this.txtDate).StringValue.Trim();
                // The date and time fields are user-editable, so the file name holds whatever text
                // is there. Only "/" and ":" are removed. For example, 14.2, "2024/05/01" and
                // "09:30" give Mac-142-20240501-0930.zip.
                string str2 = ((NSControl)this.txtTime).StringValue.Trim();

                // build zip filename using OS version and input date/time
                string filename = string.Format("Mac-{0}-{1}-{2}.zip", (object)Common.GetMacOSVersion().Replace(".", ""), (object)str1.Replace("/", ""), (object)str2.Replace(":", ""));

                // full path in user's Documents folder
                string str3 = Folder.DocumentFolder + "/" + filename;

                // show the zip path in UI
                ((NSControl)this.lblLogFile).StringValue = str3;

                // run zip command to create archive from logs folder
                AirHelper.DoTaskWaitUntilExit("/usr/bin/zip", Folder.LogsFolder, new string[7]
                {
                    "-r",
                    "-X",
                    str3,
                    ".",
                    "-i",
                    "*",
                    Folder.LogsFolder
                });

                // if zip exists, move it to the Desktop
                if (File.Exists(str3))
                {
                    // The zip is built in Documents and then moved. An archive already on the
                    // Desktop with the same name depends on MoveTo's behavior.
                    string strDesktopFile = Folder.DesktopFolder + "/" + filename;
                    str3.MoveTo(strDesktopFile);
                    if (File.Exists(strDesktopFile))
                        ((NSControl)this.lblError).StringValue = string.Format("copy {0} to desktop success", (object)filename);
                    else
                        ((NSControl)this.lblError).StringValue = "copy to desktop failure";
                }
                else
                {
                    ((NSControl)this.lblError).StringValue = "zip file not found!";
                }
                // Exceptions are only logged, so lblError may keep showing the path with no error
                // message.
                return;
            }
            catch (Exception ex)
            {
                // log unexpected exceptions
                Log.Warning(ex, nameof(btnCreateToDesktop_Activated));
                return;
            }
            finally
            {
                ((NSControl)this.btnCreateToDesktop).Enabled = true;
            }
        }

        // Create a zip of logs and upload it to JIRA as attachments
        private void btnUpload_Activated(object sender, EventArgs e)
        {
            ((NSControl)this.lblError).StringValue = "";
            ((NSControl)this.btnUpload).Enabled = false;
            // The button stays disabled during the synchronous zip and upload. The UI thread is
            // blocked until both finish.
            try
            {
                // read UI fields for bug details
                string strBugType = ((NSControl)this.txtBugType).StringValue.Trim();
                // Both values become part of the issue key "{type}-{id}" and are saved even if the
                // upload fails.
                string strBugId = ((NSControl)this.txtBugId).StringValue.Trim();
                string str1 = ((NSControl)this.txtDate).StringValue.Trim();
                string str2 = ((NSControl)this.txtTime).StringValue.Trim();

                // build filename for the zip archive
                string filename = string.Format("Mac-{0}-{1}-{2}.zip", (object)Common.GetMacOSVersion().Replace(".", ""), (object)str1.Replace("/", ""), (object)str2.Replace(":", ""));

                // path to zip in Documents
                string file = Folder.DocumentFolder + "/" + filename;

                // show zip path in UI
                ((NSControl)this.lblLogFile).StringValue = file;

                // create zip archive from logs folder
                AirHelper.DoTaskWaitUntilExit("/usr/bin/zip", Folder.LogsFolder, new string[6]
                {
                    "-r",
                    file,
                    ".",
                    "-i",
                    "*",
                    Folder.LogsFolder
                });

                // persist user-entered bug type/id
                AirConfig.Shares.BugType = strBugType;
                AirConfig.Shares.BugID = strBugId;
                // Saved before the zip is checked, so a failed attempt still remembers the entered
                // issue.
                AirConfig.Shares.SaveSetting(false);

                // proceed only if zip created
                if (File.Exists(file))
                {
                    // construct JIRA attachments URL for the issue
                    string issueAttachUrl = string.Format("http://jira.example:8090/rest/api/2/issue/{0}-{1}/attachments", (object)strBugType, (object)strBugId);
                    // post file to JIRA via WebHelper
                    string pattern = WebHelper.Shares.PostToJira(issueAttachUrl, file, nameof(btnUpload_Activated));
                    ((NSControl)this.lblStatus).StringValue = pattern.Compare("1") ? "Success" : pattern;
                    // delete local zip after attempted upload
                    file.DeleteFile();
                }
                else
                {
                    // report missing zip
                    ((NSControl)this.lblError).StringValue = string.Format("zip file {0} not found!", (object)filename);
                }
                // The local zip is deleted whatever the upload result, so a failed upload leaves
                // no archive to retry with.
                return;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, nameof(btnUpload_Activated));
                return;
            }
            finally
            {
                ((NSControl)this.btnUpload).Enabled = true;
            }
        }

        public UploadLog Window
        {
            get
            {
                return (UploadLog)base.Window;
            }
        }

        [Outlet]
        private NSButton btnClearLogs { get; set; }

        [Outlet]
        private NSButton btnCloseWindow { get; set; }

        [Outlet]
        private NSButton btnCreateToDesktop { get; set; }

        [Outlet]
        private NSButton btnOpenLogFolder { get; set; }

        [Outlet]
        private NSButton btnRefresh { get; set; }

        [Outlet]
        private NSButton btnUpload { get; set; }

        [Outlet]
        private NSTextField lblError { get; set; }

        [Outlet]
        private NSTextField lblLogFile { get; set; }

        [Outlet]
        private NSTextField lblStatus { get; set; }

        [Outlet]
        private NSTextField txtBugId { get; set; }

        [Outlet]
        private NSTextField txtBugType { get; set; }

        [Outlet]
        private NSTextField txtDate { get; set; }

        [Outlet]
        private NSTextField txtTime { get; set; }

        // Releases any designer-generated outlets to free native resources
        private void ReleaseDesignerOutlets()
        {
            if (this.btnClearLogs != null)
            {
                ((NSObject)this.btnClearLogs).Dispose();
                this.btnClearLogs = (NSButton)null;
            }
            if (this.btnCloseWindow != null)
            {
                ((NSObject)this.btnCloseWindow).Dispose();
                this.btnCloseWindow = (NSButton)null;
            }
            if (this.btnCreateToDesktop != null)
            {
                ((NSObject)this.btnCreateToDesktop).Dispose();
                this.btnCreateToDesktop = (NSButton)null;
            }
            if (this.btnRefresh != null)
            {
                ((NSObject)this.btnRefresh).Dispose();
                this.btnRefresh = (NSButton)null;
            }
            if (this.btnUpload != null)
            {
                ((NSObject)this.btnUpload).Dispose();
                this.btnUpload = (NSButton)null;
            }
            if (this.lblError != null)
            {
                ((NSObject)this.lblError).Dispose();
                this.lblError = (NSTextField)null;
            }
            if (this.lblLogFile != null)
            {
                ((NSObject)this.lblLogFile).Dispose();
                this.lblLogFile = (NSTextField)null;
            }
            if (this.lblStatus != null)
            {
                ((NSObject)this.lblStatus).Dispose();
                this.lblStatus = (NSTextField)null;
            }
            if (this.txtBugId != null)
            {
                ((NSObject)this.txtBugId).Dispose();
                this.txtBugId = (NSTextField)null;
            }
            if (this.txtBugType != null)
            {
                ((NSObject)this.txtBugType).Dispose();
                this.txtBugType = (NSTextField)null;
            }
            if (this.txtDate != null)
            {
                ((NSObject)this.txtDate).Dispose();
                this.txtDate = (NSTextField)null;
            }
            if (this.txtTime != null)
            {
                ((NSObject)this.txtTime).Dispose();
                this.txtTime = (NSTextField)null;
            }
            if (this.btnOpenLogFolder == null)
                return;
            ((NSObject)this.btnOpenLogFolder).Dispose();
            this.btnOpenLogFolder = (NSButton)null;
        }
    }
}
