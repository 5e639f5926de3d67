using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace DRARITEC.Album
{
    public class StickerData
    {
        public string Id { get; set; }
        public string Page { get; set; }
    }

    // A sticker taken out of a pack; once its view is opened it joins the album or counts as a duplicate.
    public class Sticker
    {
        private readonly AlbumState _album;

        public Sticker(AlbumState album, StickerData data)
        {
            _album = album;
            Data = data;
        }

        public StickerData Data { get; private set; }

        public void ProcessAfterOpening()
        {
            _album.ProcessOpened(this);
        }

        public void Stick()
        {
            _album.Stick(this);
        }
    }

    // The album's pages and the sticker ids of their slots, shipped in Resources/Album/Stickers.
    public class AlbumPages
    {
        public class Page
        {
            public string Name { get; set; }
            public string[] Stickers { get; set; }
        }

        public List<Page> Pages { get; set; }

        public IEnumerable<StickerData> Stickers
        {
            get { return Pages.SelectMany(p => p.Stickers.Select(id => new StickerData { Id = id, Page = p.Name })); }
        }

        public static AlbumPages Load()
        {
            return JsonConvert.DeserializeObject<AlbumPages>(Resources.Load<TextAsset>("Album/Stickers").text);
        }
    }
}
