/*
 * Turns native mobile-device notifications into .NET events and keeps a list of connected devices.
 * StartListen starts one background thread that subscribes OnDeviceNotification and may run the
 * CoreFoundation run loop, so notifications arrive on that thread. A connect or trust notification
 * for a device not on WiFi raises DetectDevice and starts a BackgroundWorker keyed by device ref.
 * The worker builds or refreshes an iPhoneDevice, retries while ConnectFailed handlers ask, and on
 * completion raises ConnectionChanged. Disconnect notifications go through OnRemoveDevice, which
 * raises ConnectionChanged and, unless a handler cancels, disconnects the device and drops its
 * worker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;
using GarroVik;


namespace SeldeVia
{
    public class MobileDeviceManager : IMobileDeviceManager
    {
        /// <summary>
        /// One worker per native device ref; a new connect on the same ref overwrites the entry,
        /// and OnRemoveDevice removes it.
        /// </summary>
        private System.Collections.Generic.Dictionary<nint, System.ComponentModel.BackgroundWorker> workers;

        /// <summary>
        /// Holds the delegate handed to native code so the garbage collector keeps it alive while
        /// the subscription lasts.
        /// </summary>
        private DeviceNotificationCallback deviceNotificationCallback;

        private DeviceRestoreNotificationCallback recoveryConnectCallback;

        private DeviceRestoreNotificationCallback recoveryDisconnectCallback;

        private DeviceDfuNotificationCallback dfuConnectCallback;

        private DeviceDfuNotificationCallback dfuDisconnectCallback;

        /// <summary>
        /// Devices that connected successfully, matched by identifier, so a reconnect refreshes the
        /// existing entry instead of adding another.
        /// </summary>
        private System.Collections.Generic.List<iPhoneDevice> connectedDevices;

        /// <summary>
        /// Handle from AMDeviceNotificationSubscribe; zero means the finalizer has nothing to
        /// unsubscribe.
        /// </summary>
        private nint notificationHandle;

        private System.Collections.Generic.Dictionary<object, object> driverChecks;

        /// <summary>
        /// Static, so once any instance has called StartListen, later calls on any instance return
        /// without starting another listen thread.
        /// </summary>
        private static bool isListening;

        /// <summary>
        /// Lock object for the double-checked creation in Instance, set by the static constructor.
        /// </summary>
        private static object syncRoot;

        private static MobileDeviceManager instance;

        public MobileDeviceManager()
        {
            workers = new System.Collections.Generic.Dictionary<nint, System.ComponentModel.BackgroundWorker>();
            notificationHandle = System.IntPtr.Zero;
            driverChecks = new System.Collections.Generic.Dictionary<object, object>();
            connectedDevices = new System.Collections.Generic.List<iPhoneDevice>();
        }

        /// <summary>
        /// Raised on the notification thread before the connect worker starts, with empty
        /// arguments.
        /// </summary>
        public event System.EventHandler DetectDevice;

        /// <summary>
        /// Raised from the worker thread with the device as sender; a handler sets Retry to have
        /// the worker refresh the device and try again.
        /// </summary>
        public event System.EventHandler<ConnectFailedEventArgs> ConnectFailed;

        /// <summary>
        /// Raised with kConnected or kConnectFailed when a connect worker completes, and with
        /// kDisConnected from OnRemoveDevice.
        /// </summary>
        public event System.EventHandler<ConnectionChangedEventArgs> ConnectionChanged;

        public event System.EventHandler<RecoveryConnectionChangedEventArgs> RecoveryConnectionChanged;

        public event System.EventHandler<DFUConnectionChangedEventArgs> DFUConnectionChanged;


        private string GetSupportFolderPath()
        {
            return System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), StringTable.Get(169294));
        }

        /// <summary>
        /// OnWatchedFileChanged compares changed paths against this path under the roaming
        /// application data folder.
        /// </summary>
        private string GetPairingFilePath()
        {
            return System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), StringTable.Get(169340));
        }

        /// <summary>
        /// Returns an empty string if the native call throws or yields zero. The conversion sits in
        /// finally, so it also runs after a failed call. CFRelease balances the ownership that a
        /// CoreFoundation Copy call hands over.
        /// </summary>
        private string CopyDeviceIdentifier(nint deviceRef)
        {
            string a = "";
            nint b = System.IntPtr.Zero;

            try
            {
                b = MobileDevice.AMDeviceCopyDeviceIdentifier(deviceRef);
            }
            catch (Exception exx)
            {
                Common.LogException(exx.ToString(), StringTable.Get(169788));
            }
            finally
            {
                if (b != System.IntPtr.Zero)
                {
                    a = CoreFoundation.ManagedTypeFromCFType(b).ToString();
                    CoreFoundation.CFRelease(b);
                }
            }

            return a;
        }

        /// <summary>
        /// Unsubscribes when the manager is collected. Zeroing the handle afterwards keeps the
        /// unsubscribe from being repeated.
        /// </summary>
        ~MobileDeviceManager()
        {
            if (notificationHandle != System.IntPtr.Zero )
            {
                MobileDevice.AMDeviceNotificationUnsubscribe(notificationHandle);
                notificationHandle = System.IntPtr.Zero;
            }

            deviceNotificationCallback = null;
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers see the same list the workers add to.
        /// </summary>
        public System.Collections.Generic.List<iPhoneDevice> ConnectedDevices
        {
            get
            {
                return connectedDevices;
            }

        }

        /// <summary>
        /// Compares case-insensitively by lowering both sides and returns the first match or null;
        /// a null argument throws on ToLower.
        /// </summary>
        public iPhoneDevice DeviceWithIdentifier(string identifier)
        {
            iPhoneDevice a = null;

            foreach (var b in ConnectedDevices)
            {

                if (b.Identifier.ToLower() == identifier.ToLower() )
                {
                    a = b;
                    break;
                }

            }

            return a;
        }

        /// <summary>
        /// Compares refs by value. A listed device whose ref was updated on reconnect is found
        /// under the new ref.
        /// </summary>
        public iPhoneDevice DeviceWithDeviceRef(System.IntPtr deviceRef)
        {
            iPhoneDevice a = null;

            foreach (var b in ConnectedDevices)
            {

                if (b.DeviceRef == deviceRef )
                {
                    a = b;
                    break;
                }

            }

            return a;
        }

        public bool RemoveDeviceWithIdentifier(string identifier)
        {
            return false;
        }

        public bool RemoveDeviceWithDeviceRef(nint deviceRef)
        {
            return false;
        }

        public bool RemoveDeviceWithDeviceInstance(iPhoneDevice deviceInstance)
        {
            return false;
        }

        /// <summary>
        /// Native callback, run on the listen thread. Connected and TrustSuccess share one path,
        /// Disconnected looks the device up by ref, and any other message clears
        /// notificationHandle. The outer catch logs exceptions so none propagate back into the
        /// native caller.
        /// </summary>
        private void OnDeviceNotification(ref AMDeviceNotificationCallbackInfo timEvent)
        {

            try
            {
                // Notifications that carry no device ref are ignored.
                if (timEvent.Device != System.IntPtr.Zero )
                {
                    ConnectNotificationMessage a = timEvent.Message;

                    switch (a)
                    {
                        case ConnectNotificationMessage.Connected:

                        case ConnectNotificationMessage.TrustSuccess:
                        {
                            ConnectMode b = ConnectMode.USB;

                            try
                            {
                                // If reading the interface type throws, b stays USB and the
                                // connect goes ahead.
                                b = (ConnectMode)MobileDevice.AMDeviceGetInterfaceType(timEvent.Device);

                                // This break leaves the switch, so a WiFi device gets no
                                // DetectDevice event and no worker.
                                if (b == ConnectMode.WIFI )
                                {
                                    break;
                                }

                            }
                            catch (Exception exc)
                            {
                                Common.LogException(exc.ToString(), StringTable.Get(169878));
                            }

                            System.EventArgs c = System.EventArgs.Empty;
                            DetectDevice?.Invoke(this, c);
                            System.ComponentModel.BackgroundWorker d = new System.ComponentModel.BackgroundWorker();
                            d.DoWork += new System.ComponentModel.DoWorkEventHandler(ConnectWorker_DoWork);
                            d.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(ConnectWorker_RunWorkerCompleted);
                            // Overwrites any earlier worker for the same ref without stopping it.
                            workers[timEvent.Device] = d;
                            // The notification and the mode are packed in this order;
                            // ConnectWorker_DoWork unpacks them by index.
                            d.RunWorkerAsync(new object[]
                            {
                                timEvent,
                                b
                            });
                            break;
                        }

                        case ConnectNotificationMessage.Disconnected:
                        {
                            // Only devices that reached ConnectedDevices are found here, so a
                            // device that never connected successfully raises no disconnect event.
                            iPhoneDevice e = DeviceWithDeviceRef(timEvent.Device);

                            if (e == null )
                            {
                                break;
                            }

                            OnRemoveDevice(e, timEvent.NotificationId, timEvent.Device);
                            break;
                        }

                        default:
                        {
                            // Once this handle is zeroed, the finalizer skips unsubscribing.
                            notificationHandle = System.IntPtr.Zero;
                            break;
                        }

                    }

                }

            }
            catch (Exception exx)
            {
                Common.LogException(exx.ToString());
            }

        }

        /// <summary>
        /// Runs on a thread-pool thread and reuses the device already listed under this ref, or
        /// builds a new one. Each pass ends one of three ways. Success merges the device into
        /// ConnectedDevices and stops. kAMDiTunesVersionTooLow logs and stops without raising
        /// ConnectFailed. Any other error raises ConnectFailed and loops again only if a handler
        /// set Retry.
        /// </summary>
        private void ConnectWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {

            try
            {
                var device = (iPhoneDevice)null;
                AMDeviceNotificationCallbackInfo a = (AMDeviceNotificationCallbackInfo)(e.Argument as object[])[0];
                ConnectMode b = (ConnectMode)(e.Argument as object[])[1];
                System.DateTime c = System.DateTime.Now;
                device = DeviceWithDeviceRef(a.Device);
                ConnectFailedEventArgs connectFailedEvent;

                do
                {
                    // On a retry, device is already set, so the same object is refreshed with
                    // SetDevice instead of being replaced.
                    if (device != null )
                    {
                        device.SetDevice(a.Device, b);
                    }
                    else
                    {
                        device = new iPhoneDevice(a.Device, b);
                    }

                    string eac = StringTable.Get(168534);
                    string ead = device.Identifier;
                    kAMDError eae = device.ConnectError;
                    Common.LogException(string.Format(eac, ead, eae.ToString() ) );

                    if (device.ConnectError == kAMDError.kAMDSuccess)
                    {
                        // Matches by identifier and takes the last match. A known entry keeps its
                        // place, takes the new DeviceRef and a success code, and passes its
                        // HasUsbPlay to the new object. The completion event still carries the new
                        // object, not the listed one.
                        iPhoneDevice eaf = ConnectedDevices.FindLast(aa => (aa != null) && GarroVik.LocalizationExtensions.Compare(aa.Identifier, device.Identifier));

                        if (eaf != null )
                        {
                            device.HasUsbPlay = eaf.HasUsbPlay;
                            eaf.DeviceRef = device.DeviceRef;
                            eaf.ConnectError = kAMDError.kAMDSuccess;
                        }
                        else
                        {
                            ConnectedDevices.Add( device );
                        }

                        string eag = StringTable.Get(439660);
                        object[] s = new object[]
                        {
                            device.Identifier,
                            device.ConnectError.ToString(),
                            device.HasUsbPlay,
                            device.DeviceRef
                        };
                        Common.LogException(string.Format(eag, s ) );
                        break;
                    }

                    // Breaking here skips the loop condition, so the unassigned connectFailedEvent
                    // is never read on this path.
                    if (device.ConnectError == kAMDError.kAMDiTunesVersionTooLow )
                    {
                        string fcd = StringTable.Get(168534);
                        string fce = device.Identifier;
                        kAMDError fcf = device.ConnectError;
                        Common.LogException(string.Format(fcd, fce, fcf.ToString() ) );
                        break;
                    }

                    // A fresh args object on each pass means Retry is false again unless a handler
                    // sets it this time. With no subscribers the loop ends after one failure.
                    connectFailedEvent = new ConnectFailedEventArgs(device.ConnectError);
                    ConnectFailed?.Invoke(device, connectFailedEvent);
                }
                while (connectFailedEvent.Retry );

                // Logs the elapsed milliseconds since the worker began, including every retry.
                Common.LogException(StringTable.Get(169950) + new System.TimeSpan(System.DateTime.Now.Ticks - c.Ticks).TotalMilliseconds);

                // Order must match the indexing in ConnectWorker_RunWorkerCompleted.
                e.Result = new object[]
                {
                    device,
                    a.NotificationId
                };

            }
            catch (Exception exx)
            {
                // After an exception Result stays null, so the completion handler's indexing
                // throws into its own catch and no ConnectionChanged is raised.
                Common.LogException(exx.ToString(), StringTable.Get(169970));
            }

        }

        /// <summary>
        /// Maps the worker result to kConnected when ConnectError is success and to kConnectFailed
        /// otherwise, including the iTunes-version case.
        /// </summary>
        private void ConnectWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {

            try
            {
                iPhoneDevice a = (iPhoneDevice)(e.Result as object[])[0];
                uint b = (uint)(e.Result as object[])[1];

                DeviceAction c = (a.ConnectError == kAMDError.kAMDSuccess) ? DeviceAction.kConnected : DeviceAction.kConnectFailed;
                ConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs(a, b, c));
            }
            catch (Exception exx)
            {
                Common.LogException(exx.ToString(), StringTable.Get(170030));
            }

        }

        /// <summary>
        /// Raises kDisConnected first so handlers can cancel. Otherwise it clears HasUsbPlay,
        /// disconnects, and detaches and drops this ref's worker. The device stays in
        /// ConnectedDevices, so a later reconnect with the same identifier reuses that entry.
        /// </summary>
        public void OnRemoveDevice(iPhoneDevice device, uint notificationId, nint deviceRef)
        {

            if (device != null )
            {
                var ConnectionChangeEvent = new ConnectionChangedEventArgs(device, notificationId, DeviceAction.kDisConnected);
                ConnectionChanged?.Invoke(this, ConnectionChangeEvent);

                if (!ConnectionChangeEvent.Cancel )
                {
                    device.HasUsbPlay = false;
                    device.DisconnectFromPhone();
                    System.ComponentModel.BackgroundWorker worker;
                    workers.TryGetValue(deviceRef, out worker);

                    if (worker != null )
                    {
                        // Removing freshly built delegates works because delegate equality
                        // compares target and method, not instance.
                        worker.DoWork -= new System.ComponentModel.DoWorkEventHandler(ConnectWorker_DoWork);
                        worker.RunWorkerCompleted -= new System.ComponentModel.RunWorkerCompletedEventHandler(ConnectWorker_RunWorkerCompleted);
                    }

                    if (workers.ContainsKey(deviceRef))
                    {
                        workers.Remove(deviceRef);
                    }

                }

            }

        }

        /// <summary>
        /// Looks the device up by DeviceID, removes every entry equal to it and disconnects it.
        /// Raises no event and leaves workers untouched; an unknown id does nothing.
        /// </summary>
        public void OnRemoveDevice(string deviceId)
        {
            try
            {
                var finddev = ConnectedDevices.Find(aa => (aa != null) && GarroVik.LocalizationExtensions.Compare(aa.DeviceID, deviceId));

                if (finddev != null )
                {
                    ConnectedDevices.RemoveAll(aa => (aa != null) && aa.Equals((AirDeviceBase)finddev));
                    finddev.HasUsbPlay = false;
                    finddev.DisconnectFromPhone();
                }

            }
            catch (Exception exx)
            {
                Common.LogException(exx.ToString(), StringTable.Get(439738));
            }

        }

        /// <summary>
        /// Only raises kDisConnected for the given device; null is ignored.
        /// </summary>
        public void OnRemoveDeviceRecovery(iPhoneRecoveryDevice device)
        {

            if (device != null )
            {
                RecoveryConnectionChanged?.Invoke(this, new RecoveryConnectionChangedEventArgs(device, DeviceAction.kDisConnected));
            }

        }

        private void OnRecoveryDeviceConnected(nint device)
        {
            iPhoneRecoveryDevice a = new iPhoneRecoveryDevice(device);
            System.Text.StringBuilder b = new System.Text.StringBuilder();
            b.AppendLine(StringTable.Get(170116) + a.DeviceID );
            b.AppendLine(StringTable.Get(170140) + a.DeviceName );
            b.AppendLine(StringTable.Get(170168) + a.DeviceType );
            b.AppendLine(StringTable.Get(170196) + a.ECID );
            b.AppendLine(StringTable.Get(170212) + a.IMEI );
            b.AppendLine(StringTable.Get(170228) + a.LocationID );
            b.AppendLine(StringTable.Get(170256) + a.ProductID );
            b.AppendLine(StringTable.Get(170282) + a.ProductType );
            b.AppendLine(StringTable.Get(170312) + a.SerialNumber );
            b.AppendLine(StringTable.Get(170344) + a.TypeID );
            b.AppendLine(StringTable.Get(170364) + a.Version );
            RecoveryConnectionChanged?.Invoke(this, new RecoveryConnectionChangedEventArgs(a, DeviceAction.kConnected));
        }

        /// <summary>
        /// Builds a fresh wrapper from the ref, so handlers get a different object than the connect
        /// event gave them.
        /// </summary>
        private void OnRecoveryDeviceDisconnected(nint device)
        {
            RecoveryConnectionChanged?.Invoke(this, new RecoveryConnectionChangedEventArgs(new iPhoneRecoveryDevice(device), DeviceAction.kDisConnected));
        }

        private void OnDfuDeviceConnected(nint device)
        {
            iPhoneDFUDevice a = new iPhoneDFUDevice(device);
            System.Text.StringBuilder b = new System.Text.StringBuilder();
            b.AppendLine(StringTable.Get(170116) + a.DeviceID );
            b.AppendLine(StringTable.Get(170140) + a.DeviceName );
            b.AppendLine(StringTable.Get(170168) + a.DeviceType );
            b.AppendLine(StringTable.Get(170196) + a.ECID );
            b.AppendLine(StringTable.Get(170228) + a.LocationID );
            b.AppendLine(StringTable.Get(170256) + a.ProductID );
            b.AppendLine(StringTable.Get(170282) + a.ProductType );
            b.AppendLine(StringTable.Get(170344) + a.TypeID );
            DFUConnectionChanged?.Invoke(this, new DFUConnectionChangedEventArgs(a, DeviceAction.kConnected));
        }

        /// <summary>
        /// As with recovery devices, a new wrapper is built rather than reusing the one from the
        /// connect event.
        /// </summary>
        private void OnDfuDeviceDisconnected(nint device)
        {
            iPhoneDFUDevice a = new iPhoneDFUDevice(device);
            DFUConnectionChanged?.Invoke(this, new DFUConnectionChangedEventArgs(a, DeviceAction.kDisConnected));
        }

        /// <summary>
        /// Returns at once. IsBackground means the listen thread won't keep the process alive.
        /// </summary>
        public void StartListen()
        {

            if (isListening )
            {
                return;
            }

            isListening = true;
            System.Threading.Thread a = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(ListenThread));
            a.IsBackground = true;
            // STA must be asked for before Start; a runtime without apartments refuses it.
            a.TrySetApartmentState(System.Threading.ApartmentState.STA);
            a.Start();
        }

        /// <summary>
        /// Subscribes only when the folder at iTunesHelper.AppleMobileDeviceSupport exists;
        /// otherwise it returns without logging.
        /// </summary>
        private void ListenThread(object args)
        {

            try
            {
                bool a = CoreFoundation.InitDllSuccess;
                string path = iTunesHelper.AppleMobileDeviceSupport;

                if (System.IO.Directory.Exists(path ) )
                {
                    // Stored in the field before subscribing so the delegate outlives this method
                    // while native code holds it.
                    deviceNotificationCallback = new DeviceNotificationCallback(OnDeviceNotification);

                    try
                    {
                        nint b = System.IntPtr.Zero;
                        int constValue = 1;
                        kAMDError c = kAMDError.kAMDSuccess;
                        c = (kAMDError)MobileDevice.AMDeviceNotificationSubscribe(deviceNotificationCallback, 0u, (uint)constValue, 0u, ref b);

                        // A failed subscribe drops the callback and throws a plain Exception,
                        // which the outer catch logs.
                        if (c != kAMDError.kAMDSuccess )
                        {
                            deviceNotificationCallback = null;
                            throw new System.Exception(StringTable.Get(169418) + c);
                        }

                        notificationHandle = b;

                        // CFRunLoopRun blocks this thread while dispatching callbacks. Without it
                        // the method returns right after subscribing.
                        if (MobileDevice.ShouldRunLoop() )
                        {
                            CoreFoundation.CFRunLoopRun();
                        }

                    }
                    catch (DllNotFoundException e)
                    {
                        // A missing native library is logged with its own message, apart from
                        // other failures.
                        Common.LogException(e.ToString(), StringTable.Get(169638));
                    }

                }

            }
            catch (Exception exx)
            {
                Common.LogException(exx.ToString(), StringTable.Get(169722));
            }

        }

        private void OnWatchedFileChanged(object source, System.IO.FileSystemEventArgs e)
        {

            // Case-insensitive full-path comparison; changes to other files are ignored.
            if (string.Compare(e.FullPath, GetPairingFilePath(), true) == 0 )
            {
                OnPairingFileChanged();
            }

        }

        private void OnPairingFileChanged()
        {
        }

        /// <summary>
        /// Double-checked creation: the unlocked check skips the lock once created, and the locked
        /// check stops two threads that both saw null from each making an instance.
        /// </summary>
        public static MobileDeviceManager Instance()
        {

            if (instance == null )
            {
                lock (syncRoot)
                {

                    if (instance == null )
                    {
                        instance = new MobileDeviceManager();
                    }

                }
            }

            return instance;
        }

        /// <summary>
        /// Runs before Instance first uses syncRoot, so the lock object is set by then.
        /// </summary>
        static MobileDeviceManager()
        {
            isListening = false;
            syncRoot = new object();
        }
    }

}
