namespace ZALRELIN.Device
{
    public enum StorageMountState
    {
        Mounted,
    }

    /// <summary>
    /// The byte counts of one storage medium.
    /// </summary>
    public interface IStorageSpaceInfo
    {
        string Name { get; }

        long Total { get; }

        long Available { get; }

        long Used { get; }
    }
}
