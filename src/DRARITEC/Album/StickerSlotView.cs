/*
 * A drop target for sticker cards: OnDrop sticks the dragged StickerView when its sticker's id
 * equals _id. The picture shows at Start when the injected AlbumState already has this id stuck,
 * or when Show is called.
 */
using UnityDI;
using UnityDI.SceneObjectBinding;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DRARITEC.Album
{
    // A sticker's place on a page; its picture shows once the sticker with the same id is stuck.
    public class StickerSlotView : SceneObject, IDropHandler
    {
        [SerializeField] private string _id;
        [SerializeField] private GameObject _picture;

        [Dependency]
        public AlbumState AlbumState { get; set; }

        public string Id { get { return _id; } }

        public void Start()
        {
            _picture.SetActive(AlbumState.IsStuck(_id));
        }

        public void Show()
        {
            _picture.SetActive(true);
        }

        public void OnDrop(PointerEventData eventData)
        {
            var sticker = eventData.pointerDrag != null ? eventData.pointerDrag.GetComponent<StickerView>() : null;
            if (sticker != null && sticker.StickerDataModel != null && sticker.StickerDataModel.Data.Id == _id) sticker.StickTo(this);
        }
    }
}
