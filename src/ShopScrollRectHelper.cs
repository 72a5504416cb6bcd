using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/*
	WARN: CAVE: Copy of the catalogue only because the 
	shop sceen doesn't share a shared library
 */
[RequireComponent(typeof(ScrollRect))]
public class ShopScrollRectHelper : MonoBehaviour, 
	IBeginDragHandler, IEndDragHandler, IDragHandler
{
	public ShopBanner shopBanner = null;
	private ScrollRect _scrollRect;
	
	private bool scrollOther;
	private bool scrollOtherHorizontally;
	void Awake()
	{
		_scrollRect = GetComponent<ScrollRect> ();
		scrollOtherHorizontally = _scrollRect.vertical;
	}
	
	public void OnBeginDrag(PointerEventData eventData)
	{	
		// Grab a reference to the local nearest banner control
		if( shopBanner == null)
			shopBanner = GetComponentInChildren<ShopBanner>();
		
		// Check that we are dragging the banner
		if( shopBanner != null)
		{
			float dragXDistance = Mathf.Abs(eventData.position.x - eventData.pressPosition.x);
			float dragYDistance = Mathf.Abs(eventData.position.y - eventData.pressPosition.y);
			
			if (scrollOtherHorizontally)
			{
				if (dragXDistance > dragYDistance)
				{
					scrollOther = true;
					
					_scrollRect.enabled = false;
					shopBanner.OnBannerBeginDrag(eventData);
				}
			}
			else
			{
				if (dragYDistance > dragXDistance)
				{
					scrollOther = true;
					
					_scrollRect.enabled = false;
					shopBanner.OnBannerBeginDrag(eventData);
				}
			}
		}
	}
	
	public void OnEndDrag(PointerEventData eventData)
	{
		if (scrollOther)
		{
			scrollOther = false;
			_scrollRect.enabled = true;
			
			if( shopBanner != null)
			{
                shopBanner.OnBannerEndDrag(eventData);
            }
        }
    }
    
	public void OnDrag(PointerEventData eventData)
	{
		if (scrollOther && shopBanner != null)
		{
			shopBanner.OnBannerDrag(eventData);
		}
	}
} // End
