using System;

namespace ZALRELIN.Device
{
    public enum DeviceConnectionStatus
    {
        Disconnected,
        Connected,
    }

    [Flags]
    public enum DeviceConnectPrepareStatus
    {
        Connectable = 1,
        DriverInstalled = 2,
        OtherRequirement = 4,
        Ready = 8,
    }

    public enum WaitReadyState
    {
        Ready,
    }

    [Flags]
    public enum ConnectionOptions
    {
        None = 0,
    }

    /// <summary>
    /// The task that a connection's wait runs in.
    /// </summary>
    public interface IAsyncTaskExecution
    {
    }

    /// <summary>
    /// A device's connection; its services hold what the device offers beside its managers, such
    /// as the recovery manager.
    /// </summary>
    public interface IDeviceConnection : IServiceProvider
    {
        DeviceConnectionStatus Status { get; }

        DeviceConnectPrepareStatus ConnectPrepareCheck();
    }

    public interface IUSBDeviceConnection : IDeviceConnection
    {
    }
}
