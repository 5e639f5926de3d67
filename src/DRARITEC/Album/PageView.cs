using System;
using System.Linq;
using UnityEngine;

namespace DRARITEC.Album
{
    // An album page; hiding it hides its content (slots and pictures) while the page keeps its place.
    public class PageView : MonoBehaviour
    {
        [SerializeField] private GameObject _content;

        public event Action<PageView> OnStickerDone;

        public void ShowPage(bool show)
        {
            _content.SetActive(show);
        }

        public bool IsContainsSlot(string slotId)
        {
            return GetComponentsInChildren<StickerSlotView>(true).Any(s => s.Id == slotId);
        }

        public void StickerDone()
        {
            if (OnStickerDone != null) OnStickerDone(this);
        }
    }
}
