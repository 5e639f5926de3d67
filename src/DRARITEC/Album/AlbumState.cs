/*
 * Keeps the sticker album and saves it as JSON in PlayerPrefs under one key. OnInjected must run
 * before anything else: it loads the sticker catalogue from Resources and the saved data, and
 * wires AlbumData.Changed to Save. Packs are pushed by CustomAddStickerPack and popped from the
 * end by OpenNextPack, which draws stickers; each drawn sticker goes through ProcessOpened,
 * becoming unstuck or a duplicate, and Stick moves it into the stuck list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRARITEC.UI;
using Newtonsoft.Json;
using UnityDI;
using UnityEngine;

namespace DRARITEC.Album
{
    // What the album keeps across restarts.
    public class AlbumData
    {
        /// <summary>
        /// Serialized through this private field while the property is ignored, so loading sets the
        /// value without calling Changed.
        /// </summary>
        [JsonProperty] private bool _kubaAllreadyGet;

        public List<StickersPack> StickerPacksStack = new List<StickersPack>();
        public List<string> Stuck = new List<string>();
        public List<string> Unstuck = new List<string>();
        public int Duplicates;

        /// <summary>
        /// Not saved; AlbumState sets it to Save after each load.
        /// </summary>
        [JsonIgnore] public Action Changed;

        [JsonIgnore]
        public bool KubaAllreadyGet
        {
            get { return _kubaAllreadyGet; }
            set
            {
                _kubaAllreadyGet = value;
                if (Changed != null) Changed();
            }
        }
    }

    // The sticker album: packs waiting to be opened, stickers got but not stuck yet, stuck ones and
    // the duplicates meter that gives a free pack when it fills. Saved in PlayerPrefs on each change.
    public class AlbumState : IDependent
    {
        /// <summary>
        /// Five duplicates earn a free pack.
        /// </summary>
        public const int DuplicatesForChest = 5;
        private const string Key = "AlbumState";
        /// <summary>
        /// TypeNameHandling.Auto writes the type name where an object's type differs from the
        /// declared one, so a pack of a derived type is read back as that type.
        /// </summary>
        private static readonly JsonSerializerSettings Json = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        /// <summary>
        /// Catalogue by sticker id; ToDictionary throws if the resource holds an id twice.
        /// </summary>
        private Dictionary<string, StickerData> _stickers;

        [Dependency]
        public Container Container { get; set; }

        [Dependency]
        public BaseUiController UiController { get; set; }

        public AlbumData Data { get; private set; }

        public List<Sticker> UstickedStickers { get; private set; }

        public event Action DuplicateGiven;

        public int StikerCount { get { return Data.Stuck.Count; } }

        public int AllStickerCount { get { return _stickers.Count; } }

        /// <summary>
        /// Three stuck out of twelve gives 0.25; an empty catalogue gives 0/0, which is NaN for
        /// float.
        /// </summary>
        public float FillProgress { get { return (float)StikerCount / AllStickerCount; } }

        public string ProgressText { get { return StikerCount + "/" + AllStickerCount; } }

        public bool IsFilled { get { return StikerCount >= AllStickerCount; } }

        /// <summary>
        /// Three duplicates give 0.6; the meter goes back to 0 when it reaches five.
        /// </summary>
        public float DuplicatesProgress { get { return (float)Data.Duplicates / DuplicatesForChest; } }

        public bool NextPackIsPremium
        {
            // The last pack in the stack is the one OpenNextPack takes next.
            get { return Data.StickerPacksStack.Count > 0 && Data.StickerPacksStack.Last().IsPremium; }
        }

        public void OnInjected()
        {
            // Builds _stickers, reads the saved data, wires saving and rebuilds the unstuck
            // Sticker list.
            _stickers = AlbumPages.Load().Stickers.ToDictionary(s => s.Id);
            var saved = PlayerPrefs.GetString(Key, null);
            // With nothing saved the album starts empty.
            Data = string.IsNullOrEmpty(saved) ? new AlbumData() : JsonConvert.DeserializeObject<AlbumData>(saved, Json);
            Data.Changed = Save;
            // NewSticker looks each id up in the catalogue, so a saved id missing from it throws
            // KeyNotFoundException.
            UstickedStickers = Data.Unstuck.Select(NewSticker).ToList();
        }

        private Sticker NewSticker(string id)
        {
            return new Sticker(this, _stickers[id]);
        }

        private void Save()
        {
            PlayerPrefs.SetString(Key, JsonConvert.SerializeObject(Data, Json));
            PlayerPrefs.Save();
        }

        public bool IsStuck(string id)
        {
            return Data.Stuck.Contains(id);
        }

        public void AddStickerPack(StickersPack pack, string windowContent)
        {
            CustomAddStickerPack(pack, windowContent);
        }

        // A window content names the reward content prefab of the UI bundle shown for this pack.
        public void CustomAddStickerPack(StickersPack pack, string windowContent)
        {
            Data.StickerPacksStack.Add(pack);
            // Saved before the window opens; with a null window content, or without a UI
            // controller, no window opens.
            Save();
            if (windowContent != null && UiController != null)
            {
                var window = UiController.OpenWindow("RewardWindow") as CustomContentWindow;
                window.SetContent(windowContent);
            }
        }

        // Takes the last pack added and draws its stickers; empty when no pack waits.
        public List<Sticker> OpenNextPack()
        {
            var packs = Data.StickerPacksStack;
            if (packs.Count == 0) return new List<Sticker>();
            var pack = packs[packs.Count - 1];
            packs.RemoveAt(packs.Count - 1);
            // The pack is removed and saved before drawing.
            Save();
            var owned = new HashSet<string>(Data.Stuck.Concat(Data.Unstuck));
            // Draw gets all catalogue ids and the set of owned ones, stuck and unstuck.
            return pack.Draw(_stickers.Keys.ToList(), owned).Select(NewSticker).ToList();
        }

        public void ProcessOpened(Sticker sticker)
        {
            var id = sticker.Data.Id;
            // A sticker neither stuck nor unstuck joins the unstuck list and the panel; any other
            // counts as a duplicate.
            if (!Data.Stuck.Contains(id) && !Data.Unstuck.Contains(id))
            {
                Data.Unstuck.Add(id);
                UstickedStickers.Add(sticker);
                Save();
                return;
            }
            Data.Duplicates++;
            Save();
            if (DuplicateGiven != null) DuplicateGiven();
            // With four duplicates, one more makes five: the meter goes back to 0 and a pack
            // resolved as "RandomStickerPack" is added with no window content, so no reward window
            // opens.
            if (Data.Duplicates >= DuplicatesForChest)
            {
                Data.Duplicates = 0;
                AddStickerPack(Container.Resolve<StickersPack>("RandomStickerPack"), null);
            }
        }

        public void Stick(Sticker sticker)
        {
            var id = sticker.Data.Id;
            // Removes the id from the unstuck list and its Sticker objects from the panel list,
            // then adds it to Stuck only once, so sticking twice leaves one entry.
            Data.Unstuck.Remove(id);
            UstickedStickers.RemoveAll(s => s.Data.Id == id);
            if (!Data.Stuck.Contains(id)) Data.Stuck.Add(id);
            Save();
        }
    }
}
