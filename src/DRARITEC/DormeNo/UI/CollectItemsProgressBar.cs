/*
 * Fills collection slots as the player taps collectable scene objects. Awake finds every
 * UserInputClickInteractiveObject whose id is in _collectableObjTypes and subscribes to its click.
 * Each click unsubscribes that object, takes the next entry of _items in order, places it at the
 * object's screen position and moves it to anchored zero, playing effects on the way.
 */
using System.Collections;
using System.Linq;
using DG.Tweening;
using UnityDI.SceneObjectBinding;
using UnityEngine;

namespace DRARITEC.DormeNo.UI
{
    public class CollectItemsProgressBar : SceneObject
    {
        [SerializeField]
        private AnimationCurve _xAnimationCurve;

        [SerializeField]
        private AnimationCurve _yAnimationCurve;

        [SerializeField]
        private GameObject _initFx;

        [SerializeField]
        private GameObject _toSlotFx;

        [SerializeField]
        private SceneInteractiveObjects[] _collectableObjTypes;

        /// <summary>
        /// Needs one entry per object that can be clicked, since the index grows with every click.
        /// </summary>
        [SerializeField]
        private RectTransform[] _items;
        private int _currentItemIndex;

        public Camera Camera { get { return Camera.main; } }

        private UserInputClickInteractiveObject[] _interactiveObjects;

        public override void Awake()
        {
            base.Awake();
            // FindObjectsOfType returns only active objects present at Awake; objects added later
            // are not tracked.
            _interactiveObjects = FindObjectsOfType<UserInputClickInteractiveObject>()
                .Where(o => _collectableObjTypes.Contains(o.InteractiveObjectId))
                .ToArray();
            foreach (var obj in _interactiveObjects)
            {
                obj.Clicked += UserInputInteractiveObjectOnClicked;
            }
        }

        private void UserInputInteractiveObjectOnClicked(UserInputClickInteractiveObject obj)
        {
            var startPos = Camera.WorldToScreenPoint(obj.transform.position);
            obj.Clicked -= UserInputInteractiveObjectOnClicked;
            var item = _items[_currentItemIndex].gameObject;
            item.gameObject.SetActive(true);
            item.transform.position = startPos;
            // An empty curve on either axis falls back to a 0.5-second DOTween move, which plays
            // no _toSlotFx at the end.
            if (_xAnimationCurve.keys.Length == 0 || _yAnimationCurve.keys.Length == 0)
            {
                item.GetComponent<RectTransform>().DOAnchorPos(Vector2.zero, 0.5f);
            }
            else
            {
                StartCoroutine(Move(item));
            }
            item.GetComponent<ClollectItemUi>().PlayFx(_initFx);
            _currentItemIndex++;
        }

        /// <summary>
        /// Runs for about one second, since i grows by the frame time up to 1. Each frame the
        /// straight-line point is scaled per axis by the curve values at i. Example: start (200,
        /// 100), i = 0.5 gives (100, 50); x curve 0.5 and y curve 1.2 place it at (50, 60). The
        /// final snap to zero hides any curve that does not end at zero.
        /// </summary>
        private IEnumerator Move(GameObject item)
        {
            var rectTransform = item.GetComponent<RectTransform>();
            var startPosition = rectTransform.anchoredPosition;
            var i = 0f;
            while (i < 1f)
            {
                var newLinearPoint = Vector2.Lerp(startPosition, Vector2.zero, i);
                var point = new Vector2(newLinearPoint.x * _xAnimationCurve.Evaluate(i), newLinearPoint.y * _yAnimationCurve.Evaluate(i));
                rectTransform.anchoredPosition = point;
                yield return new WaitForEndOfFrame();
                i += Time.deltaTime;
            }
            rectTransform.anchoredPosition = Vector2.zero;
            item.GetComponent<ClollectItemUi>().PlayFx(_toSlotFx);
        }
    }
}
