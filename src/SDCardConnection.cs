/*
 * USB connection for an SD card that always reports itself connected and ready, with no driver
 * check or wait step. Both transfer rates are fixed at 30 × 1024 × 1024 = 31,457,280 bytes per
 * second.
 */
using System;
using DeviceInterface = ZALRELIN.Device;

namespace ZALRELIN.Device.SDCard
{
    public class SDCardConnection : ZALRELIN.Device.Connection.USBDeviceConnection
    {
        public SDCardConnection(USBDeviceBaseInfo usbBaseInfo)
            : base(usbBaseInfo)
        {
            Status = ZALRELIN.Device.DeviceConnectionStatus.Connected;
        }

        public override DeviceConnectPrepareStatus ConnectPrepareCheck()
        {
            Status = ZALRELIN.Device.DeviceConnectionStatus.Connected;
            // Reports every prepare requirement as met at once by OR-ing all four flags.
            return DeviceConnectPrepareStatus.Connectable | DeviceConnectPrepareStatus.DriverInstalled | DeviceConnectPrepareStatus.OtherRequirement|DeviceConnectPrepareStatus.Ready;
        }

        /// <summary>
        /// Returns true immediately, whatever state is expected.
        /// </summary>
        protected override bool DoWaitReady(DeviceInterface.IAsyncTaskExecution task, WaitReadyState expectState, IntPtr wndOwner, DeviceInterface.ConnectionOptions options)
        {
            Status = DeviceInterface.DeviceConnectionStatus.Connected;
            return true;
        }

        public override double ReadTransferRate
        {
            get
            {
                //should be 30M/s
                return 30 * 1024 * 1024;
            }
        }

        public override double WriteTransferRate
        {
            get
            {
                return 30 * 1024 * 1024;
            }
        }
    }
}
