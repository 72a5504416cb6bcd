using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// One opened book as DataManager read it from its plist: type, language and pages in reading
/// order. Page indexes are positions in pages.
/// </summary>
[Serializable]
public class BookData
{
	public string BookFolder = string.Empty;
	public BookType bookType = BookType.PictureBook;
	public string language = string.Empty;
	public List<PageData> pages = new List<PageData>();

	public PageData GetPageData(int index)
	{
		if (index < 0 || index >= pages.Count)
		{
			if (Debug.isDebugBuild) Debug.LogWarning("BookData: GetPageData: no page " + index + " in " + BookFolder);
			return null;
		}
		return pages[index];
	}
}
