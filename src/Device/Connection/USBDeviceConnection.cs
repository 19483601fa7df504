using System;
using System.ComponentModel.Design;

namespace ZALRELIN.Device.Connection
{
    /// <summary>
    /// The connection to a device found on USB. Its service container holds what the device
    /// offers beside its managers.
    /// </summary>
    public abstract class USBDeviceConnection : IUSBDeviceConnection, IServiceContainer
    {
        private readonly ServiceContainer services = new ServiceContainer();
        private USBDeviceBaseInfo baseInfo;

        protected USBDeviceConnection(USBDeviceBaseInfo baseInfo)
        {
            this.baseInfo = baseInfo;
        }

        public USBDeviceBaseInfo BaseInfo
        {
            get { return this.baseInfo; }
        }

        public DeviceConnectionStatus Status { get; protected set; }

        /// <summary>
        /// Tells what the connection still needs before the device can be used.
        /// </summary>
        public virtual DeviceConnectPrepareStatus ConnectPrepareCheck()
        {
            return this.Status == DeviceConnectionStatus.Connected
                ? DeviceConnectPrepareStatus.Connectable | DeviceConnectPrepareStatus.Ready
                : DeviceConnectPrepareStatus.Connectable;
        }

        /// <summary>
        /// Starts a task that waits until the device reaches the expected state.
        /// </summary>
        public IAsyncTask WaitReady(WaitReadyState expectState, IntPtr wndOwner, ConnectionOptions options, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = new AsyncTask(delegate(AsyncTask t, object state)
            {
                return this.DoWaitReady(t, expectState, wndOwner, options);
            }, null, completed, userState);
            task.Start();
            return task;
        }

        protected abstract bool DoWaitReady(IAsyncTaskExecution task, WaitReadyState expectState, IntPtr wndOwner, ConnectionOptions options);

        /// <summary>
        /// Bytes per second read from the device.
        /// </summary>
        public virtual double ReadTransferRate
        {
            get { return 0; }
        }

        /// <summary>
        /// Bytes per second written to the device.
        /// </summary>
        public virtual double WriteTransferRate
        {
            get { return 0; }
        }

        #region IServiceContainer Members

        public object GetService(Type serviceType)
        {
            return this.services.GetService(serviceType);
        }

        public void AddService(Type serviceType, object serviceInstance)
        {
            this.services.AddService(serviceType, serviceInstance);
        }

        public void AddService(Type serviceType, object serviceInstance, bool promote)
        {
            this.services.AddService(serviceType, serviceInstance, promote);
        }

        public void AddService(Type serviceType, ServiceCreatorCallback callback)
        {
            this.services.AddService(serviceType, callback);
        }

        public void AddService(Type serviceType, ServiceCreatorCallback callback, bool promote)
        {
            this.services.AddService(serviceType, callback, promote);
        }

        public void RemoveService(Type serviceType)
        {
            this.services.RemoveService(serviceType);
        }

        public void RemoveService(Type serviceType, bool promote)
        {
            this.services.RemoveService(serviceType, promote);
        }

        #endregion
    }
}
