/*
 * Describes a device's app documents for hosts. The manager lists apps, each app lists its
 * documents, and each document is a recovered file that knows its owning app.
 */
using ZALRELIN.Conversion;

namespace ZALRELIN.Device
{
    public interface IAppDocumentManager : IMobileResManager
    {
        IAppDocumentList Apps { get; }
    }

    public interface IAppDocumentList : IDataItemList<IAppDocumentItem>
    {
    }

    public interface IAppDocumentItem
    {
        string AppName { get; }

        IAppDocumentFileList Documents { get; }
    }

    public interface IAppDocumentFileList : IDataItemList<IAppDocumentFile>
    {
    }

    public interface IAppDocumentFile : IBaseMedia
    {
        IAppDocumentItem Owner { get; }
    }
}
