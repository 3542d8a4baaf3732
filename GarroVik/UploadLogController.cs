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
                this.Window.MovableByWindowBackground = true;       // allow dragging window by background
                this.Window.ReleasedWhenClosed = true;             // window will be released when closed

                // Hide standard window buttons (minimize, full screen, zoom)
                NSView_Extension.StandWindowButtonHide(this.Window, NSWindowButton.MiniaturizeButton, null);
                // The full screen button is hidden as well, which SwitchDesktopController does not
                // do.
                NSView_Extension.StandWindowButtonHide(this.Window, NSWindowButton.FullScreenButton, null);
                NSView_Extension.StandWindowButtonHide(this.Window, NSWindowButton.ZoomButton, null);

                // Populate date/time fields from current time: yyyy/MM/dd and HH:mm
                this.txtDate.StringValue = DateTime.Now.ToString("yyyy/MM/dd");
                this.txtTime.StringValue = DateTime.Now.ToString("HH:mm");

                // Copy persisted values from config into UI controls
                this.txtBugType.StringValue = AirConfig.Shares.BugType;
                this.txtBugId.StringValue = AirConfig.Shares.BugID;

                // Assign system refresh image to refresh button
                this.btnRefresh.Image = NSImage.ImageNamed(NSImageName.RefreshTemplate);

                // Wire up button activation handlers for buttons in the UI
                this.btnUpload.Activated += new EventHandler(this.btnUpload_Activated);
                this.btnCreateToDesktop.Activated += new EventHandler(this.btnCreateToDesktop_Activated);
                this.btnCloseWindow.Activated += new EventHandler(this.btnCloseWindow_Activated);
                this.btnCloseWindow.Hidden = true;
                this.btnClearLogs.Activated += new EventHandler(this.btnClearLogs_Activated);
                this.btnRefresh.Activated += new EventHandler(this.btnRefresh_Activated);
                this.btnOpenLogFolder.Activated += new EventHandler(this.btnOpenLogFolder_Activated);

                // Clear status labels
                this.lblLogFile.StringValue = "";
                this.lblStatus.StringValue = "";
                this.lblError.StringValue = "";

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
            this.txtDate.StringValue = DateTime.Now.ToString("yyyy/MM/dd");
            this.txtTime.StringValue = DateTime.Now.ToString("HH:mm");
        }

        // Clears log files folder and closes window
        private void btnClearLogs_Activated(object sender, EventArgs e)
        {
            // Closes the window straight away, so the "Clear All" label is never seen.
            FileHelper.DeleteLogFolder();
            this.lblError.StringValue = "Clear All";
            this.Window.Close();
        }

        // Closes the upload log window without performing other actions
        private void btnCloseWindow_Activated(object sender, EventArgs e)
        {
            this.Window.Close();
        }

        // Create a zip of logs folder and move it to the Desktop
        private void btnCreateToDesktop_Activated(object sender, EventArgs e)
        {
            this.btnCreateToDesktop.Enabled = false;
            // The button is disabled while zip runs synchronously, and finally enables it again on
            // every path.
            try
            {
                // clear previous errors
                this.lblError.StringValue = "";

                // gather date/time input values
                string date = this.txtDate.StringValue.Trim();
                // The date and time fields are user-editable, so the file name holds whatever text
                // is there. Only "/" and ":" are removed. For example, 14.2, "2024/05/01" and
                // "09:30" give Mac-142-20240501-0930.zip.
                string time = this.txtTime.StringValue.Trim();

                // build zip filename using OS version and input date/time
                string filename = string.Format("Mac-{0}-{1}-{2}.zip", Common.GetMacOSVersion().Replace(".", ""), date.Replace("/", ""), time.Replace(":", ""));

                // full path in user's Documents folder
                string zipFile = Folder.DocumentFolder + "/" + filename;

                // show the zip path in UI
                this.lblLogFile.StringValue = zipFile;

                // run zip command to create archive from logs folder
                AirHelper.DoTaskWaitUntilExit("/usr/bin/zip", Folder.LogsFolder, new string[7]
                {
                    "-r",
                    "-X",
                    zipFile,
                    ".",
                    "-i",
                    "*",
                    Folder.LogsFolder
                });

                // if zip exists, move it to the Desktop
                if (File.Exists(zipFile))
                {
                    // The zip is built in Documents and then moved. An archive already on the
                    // Desktop with the same name depends on MoveTo's behavior.
                    string strDesktopFile = Folder.DesktopFolder + "/" + filename;
                    zipFile.MoveTo(strDesktopFile);
                    if (File.Exists(strDesktopFile))
                        this.lblError.StringValue = string.Format("copy {0} to desktop success", filename);
                    else
                        this.lblError.StringValue = "copy to desktop failure";
                }
                else
                {
                    this.lblError.StringValue = "zip file not found!";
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
                this.btnCreateToDesktop.Enabled = true;
            }
        }

        // Create a zip of logs and upload it to JIRA as attachments
        private void btnUpload_Activated(object sender, EventArgs e)
        {
            this.lblError.StringValue = "";
            this.btnUpload.Enabled = false;
            // The button stays disabled during the synchronous zip and upload. The UI thread is
            // blocked until both finish.
            try
            {
                // read UI fields for bug details
                string strBugType = this.txtBugType.StringValue.Trim();
                // Both values become part of the issue key "{type}-{id}" and are saved even if the
                // upload fails.
                string strBugId = this.txtBugId.StringValue.Trim();
                string date = this.txtDate.StringValue.Trim();
                string time = this.txtTime.StringValue.Trim();

                // build filename for the zip archive
                string filename = string.Format("Mac-{0}-{1}-{2}.zip", Common.GetMacOSVersion().Replace(".", ""), date.Replace("/", ""), time.Replace(":", ""));

                // path to zip in Documents
                string file = Folder.DocumentFolder + "/" + filename;

                // show zip path in UI
                this.lblLogFile.StringValue = file;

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
                    string issueAttachUrl = string.Format("http://jira.example:8090/rest/api/2/issue/{0}-{1}/attachments", strBugType, strBugId);
                    // post file to JIRA via WebHelper
                    string pattern = WebHelper.Shares.PostToJira(issueAttachUrl, file, nameof(btnUpload_Activated));
                    this.lblStatus.StringValue = pattern.Compare("1") ? "Success" : pattern;
                    // delete local zip after attempted upload
                    file.DeleteFile();
                }
                else
                {
                    // report missing zip
                    this.lblError.StringValue = string.Format("zip file {0} not found!", filename);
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
                this.btnUpload.Enabled = true;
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
                this.btnClearLogs.Dispose();
                this.btnClearLogs = null;
            }
            if (this.btnCloseWindow != null)
            {
                this.btnCloseWindow.Dispose();
                this.btnCloseWindow = null;
            }
            if (this.btnCreateToDesktop != null)
            {
                this.btnCreateToDesktop.Dispose();
                this.btnCreateToDesktop = null;
            }
            if (this.btnRefresh != null)
            {
                this.btnRefresh.Dispose();
                this.btnRefresh = null;
            }
            if (this.btnUpload != null)
            {
                this.btnUpload.Dispose();
                this.btnUpload = null;
            }
            if (this.lblError != null)
            {
                this.lblError.Dispose();
                this.lblError = null;
            }
            if (this.lblLogFile != null)
            {
                this.lblLogFile.Dispose();
                this.lblLogFile = null;
            }
            if (this.lblStatus != null)
            {
                this.lblStatus.Dispose();
                this.lblStatus = null;
            }
            if (this.txtBugId != null)
            {
                this.txtBugId.Dispose();
                this.txtBugId = null;
            }
            if (this.txtBugType != null)
            {
                this.txtBugType.Dispose();
                this.txtBugType = null;
            }
            if (this.txtDate != null)
            {
                this.txtDate.Dispose();
                this.txtDate = null;
            }
            if (this.txtTime != null)
            {
                this.txtTime.Dispose();
                this.txtTime = null;
            }
            if (this.btnOpenLogFolder == null)
                return;
            this.btnOpenLogFolder.Dispose();
            this.btnOpenLogFolder = null;
        }
    }
}
