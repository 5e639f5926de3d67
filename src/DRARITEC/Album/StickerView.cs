using System;
using DRARITEC.DormeNo.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DRARITEC.Album
{
    // A sticker card. In a chest it lies face down until clicked; in the album's sticker panel it is
    // dragged onto its slot, where it sticks.
    public class StickerView : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler,
        IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum StickerViewModes
        {
            Free,
            OnTheCorrespondingPage
        }

        [SerializeField] private GameObject _face;
        [SerializeField] private GameObject _back;
        [SerializeField] private Text _label;

        private AlbumWindow _album;
        private bool _closed;
        private bool _stuck;

        public StickerViewModes Mode { get; set; }

        public Sticker StickerDataModel { get; private set; }

        public event Action<StickerView> OnStickerUp;
        public event Action<StickerView> OnStickerDown;
        public event Action<StickerView> Clicked;
        public event Action<StickerView> Opened;

        public void Init(Sticker sticker, AlbumWindow album, bool closed = false)
        {
            StickerDataModel = sticker;
            _album = album;
            _closed = closed;
            _label.text = sticker.Data.Id;
            _face.SetActive(!closed);
            _back.SetActive(closed);
            gameObject.SetActive(true);
        }

        public void Open()
        {
            _closed = false;
            _face.SetActive(true);
            _back.SetActive(false);
            if (Opened != null) Opened(this);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!_closed) return;
            Open();
            if (Clicked != null) Clicked(this);
            // A new sticker from a chest joins the album's sticker panel.
            if (_album != null && _album.AlbumState.UstickedStickers.Contains(StickerDataModel)) _album.AddSticker(StickerDataModel);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (_closed || _album == null) return;
            if (OnStickerDown != null) OnStickerDown(this);
            if (Mode == StickerViewModes.OnTheCorrespondingPage) _album.OpenPageWithSlot(StickerDataModel.Data.Id);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!eventData.dragging) Release();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (_closed || _album == null) return;
            transform.position += new Vector3(eventData.delta.x, eventData.delta.y, 0f);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            Release();
        }

        // Called by the slot it was dropped on, when the ids match.
        public void StickTo(StickerSlotView slot)
        {
            _stuck = true;
            StickerDataModel.Stick();
            slot.Show();
            slot.GetComponentInParent<PageView>().StickerDone();
        }

        // Back to the sticker panel unless it stuck; a stuck card leaves its place to the slot's picture.
        private void Release()
        {
            if (_closed || _album == null) return;
            if (!_stuck)
            {
                transform.SetParent(_album.StickersPanel);
                transform.localPosition = Vector3.zero;
            }
            if (OnStickerUp != null) OnStickerUp(this);
            if (_stuck) Destroy(gameObject);
        }
    }
}
