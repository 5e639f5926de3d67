/*
 * Scales a UI element up on pointer down and back on release, and turns those callbacks into
 * events raised from Update. While the element is held, BtnDown is raised every frame with the
 * last pointer data. On release, BtnUp is raised once and the stored data is cleared. A static
 * counter shared by every listener tracks how many are held.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;



public class ButtonListener : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    private bool _pressed;
    private PointerEventData _currentEvent;
    /// <summary>
    /// Shared by all instances and never drops below zero. ResetButtonListener sets it back to
    /// zero.
    /// </summary>
    static int CountDownBtn = 0;

    [SerializeField]
    private bool _isMultiTouch;

    [SerializeField]
    private float _maxScale = 1f;

    public event Action<PointerEventData> BtnDown;
    public event Action<PointerEventData> BtnUp;

    public void OnPointerDown(PointerEventData eventData)
    {
        CountDownBtn++;
        transform.DOScale(_maxScale, 0.2f);
        _currentEvent = eventData;
        _pressed = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        CountDownBtn--;
        CountDownBtn = Math.Max(0, CountDownBtn);
        transform.DOScale(1f, 0.2f);
        _currentEvent = eventData;
        _pressed = false;
    }

    void Update()
    {
        if (_currentEvent != null)
        {
            if (_pressed)
            {
                if (BtnDown != null)
                {
                    // With two buttons held the count is 2, so single-touch listeners stop raising
                    // BtnDown until one is released.
                    if (CountDownBtn == 1 || _isMultiTouch)
                        BtnDown(_currentEvent); 
     
                }
            }
            else
            {
                if (BtnUp != null)
                {
                    BtnUp(_currentEvent);
                }
                _currentEvent = null;
            }
        }

    }

    private void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus)
        {
            transform.DOScale(1f, 0.2f);
        }
    }

    public static void ResetButtonListener()
    {
        CountDownBtn = 0;
    }
}
