using System.Drawing;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A device's information, first taken from what it reported when it was found.
    /// </summary>
    public class DeviceInfo : IDeviceInfo
    {
        public DeviceInfo(IDeviceBaseInfo baseInfo)
        {
            this.LoadBaseInfo(baseInfo);
        }

        /// <summary>
        /// Takes the model, maker, name, IMEI and platform from the base information.
        /// </summary>
        public virtual void LoadBaseInfo(IDeviceBaseInfo baseInfo)
        {
            this.Model = baseInfo.Model;
            this.Manufacturer = baseInfo.Manufacturer;
            this.CustomName = baseInfo.Name;
            this.IMEI = baseInfo.IMEI;
            this.OSPlatform = baseInfo.Platform;
        }

        public string Model { get; set; }

        public string Manufacturer { get; set; }

        public string CustomName { get; set; }

        public string IMEI { get; set; }

        public MobilePlatformID OSPlatform { get; set; }

        public Size ScreenSize { get; set; }
    }
}
