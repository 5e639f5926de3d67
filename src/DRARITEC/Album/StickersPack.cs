using System.Collections.Generic;
using System.Linq;
using DRARITEC.DormeNo;
using DRARITEC.Generic.Extensions;
using UnityEngine;

namespace DRARITEC.Album
{
    // A closed pack waiting in the album's stack; its stickers are drawn when it is opened.
    public abstract class StickersPack
    {
        public const int Size = 3;

        public bool IsPremium { get; set; }

        public abstract StickerPackTypes Type { get; }

        public void SetPremium()
        {
            IsPremium = true;
        }

        public abstract List<string> Draw(IList<string> all, ICollection<string> owned);

        protected static List<string> DrawRandom(IList<string> from, int count)
        {
            return Enumerable.Range(0, count).Select(_ => from.RandomElement()).ToList();
        }
    }

    // Any stickers of the album, repeats allowed.
    public class RandomStickerPack : StickersPack
    {
        public override StickerPackTypes Type { get { return StickerPackTypes.Simple; } }

        public override List<string> Draw(IList<string> all, ICollection<string> owned)
        {
            return DrawRandom(all, Size);
        }
    }

    // Different stickers the player doesn't have yet; random ones fill up what the album lacks.
    public class PremiumStickerPack : StickersPack
    {
        public override StickerPackTypes Type { get { return StickerPackTypes.Premium; } }

        public override List<string> Draw(IList<string> all, ICollection<string> owned)
        {
            var missing = all.Where(id => !owned.Contains(id)).OrderBy(_ => Random.value).Take(Size).ToList();
            missing.AddRange(DrawRandom(all, Size - missing.Count));
            return missing;
        }
    }

    // The stickers a quest names.
    public class StaticStickerPack : StickersPack
    {
        public string[] Stickers { get; set; }

        public override StickerPackTypes Type { get { return StickerPackTypes.Perdefined; } }

        public void Init(string[] stickers)
        {
            Stickers = stickers;
        }

        public override List<string> Draw(IList<string> all, ICollection<string> owned)
        {
            return Stickers.Where(all.Contains).ToList();
        }
    }
}
