/*
 * Pages a horizontal strip of PageView children with DOTween: GoToPage finds the page's index
 * among the strip's direct children and tweens the content's local x to minus that index times the
 * page width, then raises PageChanged. A drag raises StartDrag and, when it ends, moves one page
 * toward the swipe unless locked. Every page change sets the lock, and only UnlockScrolling clears
 * it, so some listener must call it for swipes to work again.
 */
using System;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DRARITEC.Album
{
    // Pages side by side in a content strip; a swipe or a jump moves the strip so one page fills the
    // view. Scrolling stays locked from the start of a page change until UnlockScrolling.
    public class SnapScroll : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField] private Transform _content;
        [SerializeField] private float _pageWidth = 1024f;
        [SerializeField] private float _duration = 0.3f;

        private PageView _current;
        private bool _locked;

        public bool CanDrag { get { return !_locked; } }

        public event Action<PageView> PageChanged;
        public event Action StartDrag;
        public event Action StartChangingPage;

        private PageView[] Pages
        {
            // Only direct children of the strip count, so a PageView nested deeper is never a
            // page.
            get { return _content.GetComponentsInChildren<PageView>(true).Where(p => p.transform.parent == _content).ToArray(); }
        }

        public void UnlockScrolling()
        {
            _locked = false;
        }

        public void GoToPage(PageView page)
        {
            var index = Array.IndexOf(Pages, page);
            if (index < 0) return;
            _locked = true;
            _current = page;
            if (StartChangingPage != null) StartChangingPage();
            _content.DOLocalMoveX(-index * _pageWidth, _duration).OnComplete(() =>
            {
                if (PageChanged != null) PageChanged(page);
            });
        }

        public void ScrollByOne(bool forward)
        {
            var pages = Pages;
            // With no current page the index counts as 0, so forward goes to page 1; the result is
            // clamped, so at the last page forward stays there.
            var index = Mathf.Clamp(Mathf.Max(0, Array.IndexOf(pages, _current)) + (forward ? 1 : -1), 0, pages.Length - 1);
            GoToPage(pages[index]);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (StartDrag != null) StartDrag();
        }

        public void OnDrag(PointerEventData eventData)
        {
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (_locked) return;
            // A release left of the press point goes forward.
            ScrollByOne(eventData.position.x < eventData.pressPosition.x);
        }
    }
}
