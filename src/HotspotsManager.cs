using UnityEngine;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Keeps the sound hotspots of the pages on screen in a pool of SoundHotspot objects made at
/// Awake (from soundHotspotPrefab, or plain objects when the scene sets none). The first
/// assignedCount objects show the hotspots of the visible pages (or of the open comic panel); the
/// next one is NextFreeSoundHotspot, the one a new outline is drawn on. A new or removed hotspot
/// goes into or out of its page's list in DataManager's book and marks the book dirty.
/// </summary>
public class HotspotsManager : MonoBehaviour
{
	public static HotspotsManager instance;

	public GameObject soundHotspotPrefab;
	public int soundHotspotCount = 20;

	public Color hotspotNormalColor = new Color(1f, 1f, 1f, 0.5f);
	public Color selectedHotspotColor = new Color(0.2f, 0.6f, 1f, 0.7f);
	public Color playingHotspotColor = new Color(0.3f, 0.9f, 0.3f, 0.7f);
	public Color recordingHotspotColor = new Color(1f, 0.2f, 0.2f, 0.7f);

	public SoundHotspot SelectedHotspot { get; set; }

	List<SoundHotspot> soundHotspots = new List<SoundHotspot>();
	int assignedCount = 0;
	bool hotspotsShown = false;

	void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
		else
		{
			Destroy(gameObject);
			return;
		}

		for (int i = 0; i < soundHotspotCount; i++)
		{
			SoundHotspot hotspot = soundHotspotPrefab != null ? Instantiate(soundHotspotPrefab).GetComponent<SoundHotspot>() : new GameObject("SoundHotspot").AddComponent<SoundHotspot>();
			hotspot.gameObject.name = "SoundHotspot" + i;
			hotspot.transform.SetParent(transform, false);
			hotspot.gameObject.SetActive(true);
			hotspot.SoundHotspotIndex = i;
			soundHotspots.Add(hotspot);
		}
	}

	void OnDestroy()
	{
		if (instance == this) instance = null;
	}

	public SoundHotspot NextFreeSoundHotspot
	{
		get { return soundHotspots[assignedCount]; }
	}

	public void ShowHotspots(bool show, bool animate = true)
	{
		if (Debug.isDebugBuild) Debug.Log("HotspotsManager: ShowHotspots: " + show);
		hotspotsShown = show;
		for (int i = 0; i < assignedCount; i++) soundHotspots[i].Show(show, animate);
	}

	public void Reset()
	{
		if (Debug.isDebugBuild) Debug.Log("HotspotsManager: Reset");
		SelectedHotspot = null;
		for (int i = 0; i < assignedCount; i++)
		{
			soundHotspots[i].ClearData();
			soundHotspots[i].Show(false);
		}
		assignedCount = 0;
	}

	/// <summary>
	/// The hotspot whose outline holds the screen point, among those laid out for the visible pages
	/// (shown or not: a tap plays a hotspot while the menu is hidden).
	/// </summary>
	public SoundHotspot FindSoundHotspot(Vector2 screenPos)
	{
		Vector3 worldPos = Camera.main.ScreenToWorldPoint(screenPos);
		if (ReaderController.Instance.BookViewMode == ReaderController.ViewMode.ComicPanels)
			worldPos.y = -worldPos.y;	// as PanelController.ConvertHotspotPointForComicStrip places them

		for (int i = 0; i < assignedCount; i++)
		{
			PolygonCollider2D outline = soundHotspots[i].GetComponent<PolygonCollider2D>();
			if (outline.enabled && Contains(outline.points, soundHotspots[i].transform.InverseTransformPoint(worldPos)))
				return soundHotspots[i];
		}
		return null;
	}

	static bool Contains(Vector2[] polygon, Vector2 p)
	{
		bool inside = false;
		for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
		{
			if ((polygon[i].y > p.y) != (polygon[j].y > p.y) &&
				p.x < (polygon[j].x - polygon[i].x) * (p.y - polygon[i].y) / (polygon[j].y - polygon[i].y) + polygon[i].x)
				inside = !inside;
		}
		return inside;
	}

	/// <summary>
	/// Gives the hotspots of the visible pages, with the side each is drawn on, to the first pooled
	/// objects, and clears the objects no longer used. In comic panel view only the hotspots whose
	/// centre lies in the panel are laid out.
	/// </summary>
	public void UpdateSoundHotspots()
	{
		List<SoundHotspotData> visible = new List<SoundHotspotData>();
		List<PageSide> sides = new List<PageSide>();
		ReaderController reader = ReaderController.Instance;

		if (reader != null && reader.IsVisible && DataManager.Instance.NumPages > 0)
		{
			if (reader.BookViewMode == ReaderController.ViewMode.ComicPanels)
			{
				KeyValuePair<int, int> pageAndPanel = DataManager.Instance.GetPageAndPanelFromPanelIndex(reader.CurrentComicPanelIndex);
				PageData page = DataManager.Instance.GetBookData().GetPageData(pageAndPanel.Key);
				if (page != null && reader.CurrentComicPanel.GetTexture(0) != null)
				{
					Rect panel = page.PanelList[pageAndPanel.Value];
					foreach (SoundHotspotData data in page.SoundHotspotList)
					{
						if (panel.Contains(data.Center + Vector2.one))
						{
							visible.Add(data);
							sides.Add(page.side);
						}
					}
				}
			}
			else
			{
				PageData left = reader.CurrentPage.GetPageData(0);
				PageData right = AppManager.IsLandscape ? reader.CurrentPage.GetPageData(1) : null;
				if (left != null)
				{
					PageSide side = AppManager.IsLandscape ? PageSide.Left : left.side;
					foreach (SoundHotspotData data in left.SoundHotspotList) { visible.Add(data); sides.Add(side); }
				}
				if (right != null && right != left)
				{
					foreach (SoundHotspotData data in right.SoundHotspotList) { visible.Add(data); sides.Add(PageSide.Right); }
				}
			}
		}

		if (visible.Count > soundHotspots.Count - 1)
		{
			if (Debug.isDebugBuild) Debug.LogWarning("HotspotsManager: UpdateSoundHotspots: " + visible.Count + " hotspots, showing " + (soundHotspots.Count - 1));
			visible.RemoveRange(soundHotspots.Count - 1, visible.Count - soundHotspots.Count + 1);
		}

		for (int i = visible.Count; i < assignedCount; i++)
		{
			soundHotspots[i].ClearData();
			soundHotspots[i].Show(false);
		}
		for (int i = 0; i < visible.Count; i++)
		{
			soundHotspots[i].ClearData();
			soundHotspots[i].SetData(visible[i], sides[i]);
			soundHotspots[i].Show(hotspotsShown);
		}
		assignedCount = visible.Count;
	}

	/// <summary>
	/// Takes a newly drawn outline (drawn as the left page: see ReaderInteractionController) onto the
	/// page it was drawn on, gives it its centre and lays the hotspots out again.
	/// </summary>
	public void AddSoundHotspotData(SoundHotspotData data)
	{
		ReaderController reader = ReaderController.Instance;
		PageData page = null;

		Vector2 min = data.PointList[0], max = data.PointList[0];
		foreach (Vector2 p in data.PointList)
		{
			min = new Vector2(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y));
			max = new Vector2(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y));
		}
		Vector2 center = (min + max) * 0.5f;

		if (reader.BookViewMode == ReaderController.ViewMode.ComicPanels)
		{
			page = DataManager.Instance.GetBookData().GetPageData(DataManager.Instance.GetPageAndPanelFromPanelIndex(reader.CurrentComicPanelIndex).Key);
		}
		else if (!AppManager.IsLandscape)
		{
			page = reader.CurrentPage.GetPageData(0);
		}
		else if (reader.IsComic)
		{
			// Both pages show the one spread: the half holding the centre decides.
			page = reader.CurrentPage.GetPageDataForSide(center.x < -0.5f ? PageSide.Left : PageSide.Right);
			if (page == null) page = reader.CurrentPage.GetPageData(0);
		}
		else
		{
			// x runs 0..2 over both pages: past 1 is the right page.
			page = reader.CurrentPage.GetPageData(0);
			if (center.x > 1f && reader.CurrentPage.GetPageData(1) != null)
			{
				page = reader.CurrentPage.GetPageData(1);
				for (int i = 0; i < data.PointList.Count; i++) data.PointList[i] -= new Vector2(1f, 0f);
				center -= new Vector2(1f, 0f);
			}
		}

		if (page == null)
		{
			if (Debug.isDebugBuild) Debug.LogWarning("HotspotsManager: AddSoundHotspotData: no page on screen");
			return;
		}

		data.Center = center;
		page.SoundHotspotList.Add(data);
		if (Debug.isDebugBuild) Debug.Log("HotspotsManager: AddSoundHotspotData: page " + page.pageNumber + ", points: " + data.PointList.Count);

		DataManager.Instance.SetDirty();
		UpdateSoundHotspots();
	}

	/// <summary>
	/// Takes the hotspot out of its page, deletes the sound recorded on it and lays the hotspots out
	/// again.
	/// </summary>
	public void RemoveSoundHotspotData(SoundHotspotData data, PageSide side)
	{
		if (Debug.isDebugBuild) Debug.Log("HotspotsManager: RemoveSoundHotspotData: side " + side);

		foreach (PageData page in DataManager.Instance.GetBookData().pages)
		{
			if (page.SoundHotspotList.Remove(data))
			{
				DataManager.Instance.SetDirty();
				break;
			}
		}

		if (!string.IsNullOrEmpty(data.RecordingFileName) && data.RecordingFileName.StartsWith("RecordedSound_"))
		{
			string recording = Application.persistentDataPath + FilePathConsts.folderProducts + FilePathConsts.folderSeparator + DataManager.Instance.GetBookData().BookFolder + FilePathConsts.folderContent + FilePathConsts.folderSeparator + data.RecordingFileName;
			if (File.Exists(recording)) File.Delete(recording);
		}

		UpdateSoundHotspots();
	}
}
