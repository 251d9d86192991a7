/*
 * Holds a jukebox album as plain data; trackList holds the nested track records the player owns,
 * and hasTrack tells whether there is any.
 */
using System.Collections.Generic;

namespace GeServerAgent.Model.Entity.ViewModel.Item
{
    /// <summary>A sound album of the jukebox and the tracks of it the player holds.</summary>
    public class SoundAlbumEntity
    {
        public class SoundAlbumTrackEntity
        {
            public long trackId { get; set; }
            public int trackNumber { get; set; }
            public string name { get; set; }
            public string resourcePath { get; set; }
            public string imagePath { get; set; }
            public bool isHomeSetting { get; set; }
        }

        public long albumId { get; set; }
        public string name { get; set; }
        public string resourcePath { get; set; }
        public List<SoundAlbumTrackEntity> trackList { get; set; } = new List<SoundAlbumTrackEntity>();

        /// <summary>
        /// False both for an empty list and for a null one, since the setter accepts null even
        /// though the list starts empty.
        /// </summary>
        public bool hasTrack => trackList != null && trackList.Count > 0;
    }
}
