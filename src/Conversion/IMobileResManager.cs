using ZALRELIN.Device;

namespace ZALRELIN.Conversion
{
    /// <summary>
    /// A manager of one kind of media: the host loads it before use, and CheckLoad empties one
    /// that is not loaded.
    /// </summary>
    public interface IMobileResManager
    {
        IAsyncTask Load(SyncCompletedHandler callback, object userState);

        IAsyncTask CheckLoad(PurposeOfPrepareLoad purpose, SyncCompletedHandler completed, object userState);

        SyncState SyncState { get; }

        int SyncVersion { get; }
    }
}
