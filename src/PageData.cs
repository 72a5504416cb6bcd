using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A page: its image (full path; a comic's two pages of a spread share one image), the side it
/// takes in a spread, its panels (0..1 of the image, y from the top) and its sound hotspots.
/// </summary>
[Serializable]
public class PageData
{
	public string assetFilename = string.Empty;
	public PageSide side = PageSide.Left;
	public int pageNumber;
	public List<Rect> PanelList = new List<Rect>();
	public List<SoundHotspotData> SoundHotspotList = new List<SoundHotspotData>();
}
