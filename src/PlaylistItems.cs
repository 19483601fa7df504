/*
 * Holds the entries of one Playlist. Adding an entry marks the owner as needing a save, and
 * entries are found or removed by their integer id.
 */
using System;
using ZALRELIN.Device;

namespace ZALRELIN.Device.SDCard
{
    internal class PlaylistItems : DataItemList<PlaylistItem, IPlaylistItem>, IPlaylistItems
    {
        private Playlist owner;


        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="owner">
        /// 创建它的播放列表
        /// </param>
        public PlaylistItems(Playlist owner)
        {
            this.owner = owner;
        }

        IPlaylistItem IPlaylistItems.Add(object mediaId)
        {
            // mediaId must be a string or null; any other type throws InvalidCastException.
            PlaylistItem pli = new PlaylistItem((string)mediaId);
            base.Add(pli);
            // The check only avoids a redundant call, since setNeedSave just sets the flag.
            if(!this.owner.IsNeedSave){
                this.owner.setNeedSave();
            }
           return pli;

        }

        /// <summary>
        /// 在播放列表项列表中根据唯一ID查找指定的播放列表
        /// </summary>
        /// <param name="id">
        /// 播放列表项ID
        /// </param>
        /// <returns>
        /// 如果列表中存在有指定ID的播放列表项则返回它，否则返回空引用
        /// </returns>
        public IPlaylistItem FindById(object id)
        {
            foreach (PlaylistItem item in this)
            {
                // int.Equals(object) matches only a boxed int. FindById(5) finds id 5, while 5L or
                // "5" never match.
                if (item.Id.Equals(id))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// 将指定播放列表项从播放列表项列表中移除
        /// </summary>
        /// <param name="id">
        /// 播放列表项ID
        /// </param>
        /// <returns>
        /// 是否移除
        /// </returns>
        public bool RemoveById(object id)
        {
            // Scans from the end, so when ids repeat, only the last matching entry is removed.
            for (int i = this.Count - 1; i >= 0; i--)
            {
                if (this[i].Id.Equals(id))
                {
                    
                    this.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }
    }
}
