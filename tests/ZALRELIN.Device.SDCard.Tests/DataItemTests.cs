/*
 * Checks that adding a scanned file through Items.Add marks a committed photo folder Modified
 * while ListAdd leaves it untouched, and how the new photo's name and path come from the scan
 * record.
 */
using Xunit;
using ZALRELIN.Device.SDCard;

namespace ZALRELIN.Device.SDCard.Tests
{
    public class DataItemTests
    {
        [Fact]
        public void AddingAScannedPhotoMarksACommittedFolderModifiedWhereListAddDoesNot()
        {
            SDCardDevice device = TestSupport.OpenDevice(TestSupport.NewFolder("card"), ScanRecoverType.DeleteScan);
            PhotoFolder folder = device.PhotoManager.Folders.RecoveryFolder;
            Assert.Equal(DataItemState.Commited, folder.ItemState);

            folder.Items.ListAdd(new Photo(folder, PhotoType.AllPhotos));
            Assert.Equal(DataItemState.Commited, folder.ItemState);

            IScanMedia photo = folder.Items.Add(TestSupport.Media("2.jpg", File_Type.File_Photo, 5000, "DCIM/b.jpg"));

            Assert.Equal(DataItemState.Modified, folder.ItemState);
            Assert.Equal(2, folder.Items.Count);
            Assert.Equal("b.jpg", ((Photo)photo).FileName);
            // The path is the scan save path joined with the id "2.jpg" minus its extension, here
            // "2". The file name is the last segment of "DCIM/b.jpg".
            Assert.Equal(System.IO.Path.Combine(device.ScanSavePath, "2"), ((Photo)photo).Path);
        }
    }
}
