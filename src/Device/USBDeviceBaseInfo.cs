/*
 * Holds the identity of one USB-attached device as read-only values: the constructor sets all nine
 * properties and nothing else in the class changes them, so an instance is a fixed snapshot.
 */
namespace ZALRELIN.Device
{
    /// <summary>
    /// The information of a device found on USB.
    /// </summary>
    public class USBDeviceBaseInfo : IDeviceBaseInfo
    {
        /// <summary>
        /// Stores the values as given, with no checks, so null strings stay null, and IsConnected
        /// records the state at creation rather than following the device.
        /// </summary>
        public USBDeviceBaseInfo(string serialNumber, string model, string manufacturer, string name, string imei,
                                 MobilePlatformID platform, string vendorId, string productId, bool isConnected)
        {
            this.SerialNumber = serialNumber;
            this.Model = model;
            this.Manufacturer = manufacturer;
            this.Name = name;
            this.IMEI = imei;
            this.Platform = platform;
            this.VendorId = vendorId;
            this.ProductId = productId;
            this.IsConnected = isConnected;
        }

        public string SerialNumber { get; private set; }

        public string Model { get; private set; }

        public string Manufacturer { get; private set; }

        public string Name { get; private set; }

        public string IMEI { get; private set; }

        public MobilePlatformID Platform { get; private set; }

        public string VendorId { get; private set; }

        public string ProductId { get; private set; }

        public bool IsConnected { get; private set; }
    }
}
