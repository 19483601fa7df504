namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A manager whose data is only read from the device: it loads as ReadSync does and saves
    /// nothing.
    /// </summary>
    public abstract class BaseMobileReadSync : ReadSync
    {
    }
}
