/*
 * Sends a drag inside a scrolling list either to the ScrollRect or to the embedded
 * ProductSlideShow, choosing once at drag start by the dominant direction. While the slideshow
 * owns a drag, the ScrollRect is disabled and drag events are forwarded; the end event re-enables
 * it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(ScrollRect))]
public class ProductSlideShowScrollHelper : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler {
    public ProductSlideShow productSlideShow;

    private ScrollRect _scrollRect;
    private bool scrollOther = false;
    private bool scrollOtherHorizontally = false;


    void Awake()
    {
        _scrollRect = GetComponent<ScrollRect>();
        // A vertical scroller hands horizontal drags to the slideshow; otherwise vertical drags go
        // to it.
        scrollOtherHorizontally = _scrollRect.vertical;
        if(productSlideShow == null)
        {
            productSlideShow = GetComponentInChildren<ProductSlideShow>();
        }
    }

    public void OnBeginDrag(PointerEventData eventData) {
        // The distance from the press point decides; equal distances leave the drag with the
        // ScrollRect.
        float fDistanceX = Mathf.Abs(eventData.position.x - eventData.pressPosition.x);
        float fDistanceY = Mathf.Abs(eventData.position.y - eventData.pressPosition.y);

        if (scrollOtherHorizontally)
        {
            if (fDistanceX > fDistanceY)
            {
                scrollOther = true;
                _scrollRect.enabled = false;
                productSlideShow.OnSlideImageBeginDrag(eventData);
            }
        }
        else
        {
            if (fDistanceY > fDistanceX)
            {
                scrollOther = true;
                _scrollRect.enabled = false;
                productSlideShow.OnSlideImageBeginDrag(eventData);
            }
        }
    }

    public void OnEndDrag(PointerEventData eventData) {
        if (scrollOther)
        {
            scrollOther = false;
            _scrollRect.enabled = true;
            productSlideShow.OnSlideImageEndDrag(eventData);
        }
    }

    public void OnDrag(PointerEventData eventData) {
        if (scrollOther)
        {
            productSlideShow.OnSlideImageDrag(eventData);
        }
    }
}
