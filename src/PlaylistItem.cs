/*
 * Represents one entry of a playlist: a record holding a media id, an order and a randomly drawn
 * item id, plus an optional media reference. PlaylistItems creates entries from media ids and
 * finds or removes them by the item id.
 */
using System;
using System.Diagnostics;
using ZALRELIN.Device;
using ZALRELIN.Tasks;

namespace ZALRELIN.Device.SDCard
{
    /// <summary>
    /// 播放列表项
    /// </summary>
    internal class PlaylistItem : DataItem<PlaylistItem.ItemRecord>, IPlaylistItem
    {
        /// <summary>
        /// Set only through the Media property; the constructor leaves it null.
        /// </summary>
        private IPlayableMedia music;

        public PlaylistItem(string mediaid)
        {
            Record.mediaid = mediaid;
            // Each item gets a new Random seeded from a fresh Guid's hash, so items created in
            // quick succession get different seeds. Next() returns a value from 0 to int.MaxValue
            // - 1. The id is not checked against the ids of other items.
            Random random = new Random(Guid.NewGuid().GetHashCode());
            Record.id = random.Next();
        }

        /// <summary>
        /// 获取媒体文件在设备上的唯一ID
        /// </summary>
        public object MediaId
        {
            [DebuggerStepThrough()]
            get { return this.Record.mediaid; }
        }

        /// <summary>
        /// 获取或设置播放列表项的次序
        /// </summary>
        public int Order
        {
            [DebuggerStepThrough()]
            get { return this.Record.order; }
            [DebuggerStepThrough()]
            set { this.Record.order = value; }
        }

        /// <summary>
        /// 同步当前列表项当依据播放列表保存数据时是否进行了保存
        /// </summary>
        public bool Checked { get; set; }

        /// <summary>
        /// 获取播放列表项在数据库中的唯一ID
        /// </summary>
        object IObjectIdKeyDataItem.Id
        {
            // Boxes the int id for the object-keyed interface.
            [DebuggerStepThrough()]
            get { return this.Record.id; }
        }

        /// <summary>
        /// 播放列表项在播放列表中的ID
        /// </summary>
        public int Id
        {
            get { return this.Record.id; }
            set { this.Record.id = value; }
        }

        /// <summary>
        /// 播放列表项对应的媒体文件
        /// </summary>
        public IPlayableMedia Media
        {
            [DebuggerStepThrough()]
            get { return music; }
            [DebuggerStepThrough()]
            set { music = value; }
        }

        /// <summary>
        /// 保存数据
        /// </summary>
        /// <param name="completed">
        /// 保存数据完成时的回调函数
        /// </param>
        /// <param name="userState">
        /// 用户自定义参数，不作任何改变
        /// </param>
        /// <returns>
        /// 异步操作控制器
        /// </returns>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 播放列表项的记录
        /// </summary>
        public class ItemRecord : DataRecord
        {
            public int id;
            /// <summary>
            /// Stays 0 until Order is set.
            /// </summary>
            public int order;
            public string mediaid;
        }
    }
}
