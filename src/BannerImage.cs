/*
 * One slide of the shop's featured banner (ShopBanner.slidePrefab): shows the featured entry's
 * preview image in the Image on the same object, and keeps the image's size for ShopBanner's
 * layout. CleanUp lets the image go when the banner is cleared.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class BannerImage : MonoBehaviour
{
	public int imageWidth = 0;
	public int imageHeight = 0;

	private Featured featuredData = null;
	private Sprite bannerSprite = null;
	private Image bannerImage = null;
	private bool debugEnable = false;

	public Sprite BannerSprite
	{
		get
		{
			return bannerSprite;
		}
		set
		{
			bannerSprite = value;
			if (GetImage() != null)
			{
				bannerImage.sprite = value;
			}
		}
	}

	public void SetData(Featured featured, int width, int height)
	{
		featuredData = featured;
		imageWidth = width;
		imageHeight = height;

		if (debugEnable && Debug.isDebugBuild) Debug.Log(gameObject.name + ": SetData: " + (featured != null ? featured.name : string.Empty) + " " + width + "x" + height);
	}

	public void CleanUp()
	{
		if (bannerSprite != null)
		{
			Sprite sprite = bannerSprite;
			BannerSprite = null;
			Destroy(sprite.texture);
			Destroy(sprite);
		}
	}

	private Image GetImage()
	{
		if (bannerImage == null)
		{
			bannerImage = GetComponent<Image>();
		}
		return bannerImage;
	}
}
