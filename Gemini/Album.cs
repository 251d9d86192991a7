/*
 * Plain data: an album entry with an id and event name owns a list of id-and-name detail entries.
 */
using System.Collections.Generic;

namespace Gemini
{
    public class AlbumEntity
    {
        public long Id;
        public string EventName;
        public List<AlbumDetailEntity> childEvents = new List<AlbumDetailEntity>();
    }

    public class AlbumDetailEntity
    {
        public long Id;
        public string Name;
    }
}
