/*
 * Holds one storage area's capacity figures for the device layer. The name, medium and mount state
 * are fixed when the object is built. Total, Available and Used are plain settable numbers filled
 * in from outside, by StorageSpaceInfos after it reads a drive. The class does not check the three
 * figures against each other; the loader is what keeps Used equal to Total minus Available.
 */
namespace ZALRELIN.Device.SDCard
{
    public class StorageSpaceInfo : IStorageSpaceInfo
    {
        private string name;
        private long total;
        private long available;
        private long used;
        private StoreMedium storeMedium;
        private StorageMountState mountState;
        private string rootPath = string.Empty;

        public StorageSpaceInfo(StoreMedium storeMedium, string rootPath)
        {
            // Name is taken once here, so later assignments to RootPath do not change it.
            this.name = UnixPath.GetFileName(rootPath);
            this.storeMedium = storeMedium;
            this.rootPath = rootPath;
            // No member of this class changes the mount state afterwards, so MountState reports
            // Mounted for the object's whole lifetime.
            this.mountState = StorageMountState.Mounted;
        }

        #region IStorageSpaceInfo Members

        public string Name
        {
            get { return this.name; }
        }

        public long Total
        {
            get
            {
                return this.total;
            }
            set
            {
                total = value;
            }
        }

        public long Available
        {
            get
            {
                return this.available;
            }
            set
            {
                available = value;
            }
        }

        public long Used
        {
            get
            {
                return this.used;
            }
            set
            {
                this.used = value;
            }
        }

        public StoreMedium StoreMedium
        {
            get { return this.storeMedium; }
        }

        public string RootPath
        {
            get
            {
                return this.rootPath;
            }
            set
            {
                rootPath = value;
            }
        }

        public StorageMountState MountState
        {
            get { return this.mountState; }  
        }

        public bool CanWrite
        {
            get { return true; }
        }

        #endregion
    }

}
