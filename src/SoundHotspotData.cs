using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A drawn sound hotspot in the coordinates PanelController.ConvertHotspotPointFor* take: its
/// outline, its centre and the recording played on a tap (a file name in the book's content
/// folder, empty for none).
/// </summary>
[Serializable]
public class SoundHotspotData
{
	public List<Vector2> PointList = new List<Vector2>();
	public string RecordingFileName = string.Empty;
	public Vector2 Center;
}
