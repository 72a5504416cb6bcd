/*
 * One slide of the product screen's slide show (ProductSlideShow.slidePrefab): shows a product
 * image in the Image on the same object. CleanUp lets the image go when the slide show is cleared.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ProductSlide : MonoBehaviour
{
	private Sprite productImageSprite = null;
	private Image productImage = null;

	public Sprite ProductImageSprite
	{
		get
		{
			return productImageSprite;
		}
		set
		{
			productImageSprite = value;
			if (GetImage() != null)
			{
				productImage.sprite = value;
			}
		}
	}

	public void CleanUp()
	{
		if (productImageSprite != null)
		{
			Sprite sprite = productImageSprite;
			ProductImageSprite = null;
			Destroy(sprite.texture);
			Destroy(sprite);
		}
	}

	private Image GetImage()
	{
		if (productImage == null)
		{
			productImage = GetComponent<Image>();
		}
		return productImage;
	}
}
