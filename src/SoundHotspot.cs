/*
 * Draws and manages one tappable sound region on a reader page: a polygon outline held in a
 * PolygonCollider2D, rendered as a filled mesh plus a Vectrosity line, linked to a
 * SoundHotspotData record. Points arrive either all at once through SetData or one by one through
 * StartDrawing, AddPoint and FinishDrawing; each path writes local-space points into the collider
 * and sets updateMesh, and Show rebuilds the mesh and outline from the collider when that flag is
 * set. Select and SetState map selection, playback and recording onto a colour that GoKit tweens
 * through the HotspotColor property. Start must run before the other methods, since it creates the
 * line and caches the collider, renderer and filter that every other method uses.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent (typeof (PolygonCollider2D))]
[RequireComponent (typeof (MeshFilter))]
[RequireComponent (typeof (MeshRenderer))]
public class SoundHotspot : MonoBehaviour
{
	#region Fields
	/// <summary>
	/// Set whenever the collider points change; Show(true) rebuilds the mesh only while this is
	/// true, and PopulateMeshFromCollider clears it.
	/// </summary>
	private bool updateMesh = true;
	private Mesh mesh;
	/// <summary>
	/// Points of the shape being drawn, in this transform's local space, mirroring what is pushed
	/// into the collider; hotspotData.PointList keeps the same touches in page coordinates.
	/// </summary>
	private List<Vector2> drawingPointsList = new List<Vector2>();
	private PolygonCollider2D polyColl2D;
	private MeshRenderer meshRend;
	private MeshFilter mf;
	public Texture lineTex;
	public int SoundHotspotIndex;
	private SoundHotspotData hotspotData;

	private PageSide pageSide;

	/// <summary>
	/// Last state applied by SetState; Select reads it before overwriting it, and
	/// MoveOffscreenLeft/Right act only when it is Selected.
	/// </summary>
	private HotspotState currentHotspotState;
	private Vectrosity.VectorLine line;
	private AbstractGoTween scaleTween;
	private Vector2 FirstDrawingPoint;
	private bool _isDrawing;
	private Color _hotspotColor;
	private AbstractGoTween ColorTween;
	private AbstractGoTween hotspotTween;
	private TriangleNet.Mesh triangleNetMesh = new TriangleNet.Mesh();
	private TriangleNet.Tools.Statistic stats;
	#endregion

	#region SoundManger delagated methods
	public enum HotspotState
	{
		Normal,
		Selected,
		PlayingSound,
		Recording
	};

	/// <summary>
	/// Must not run before Start, because it dereferences line and polyColl2D.
	/// </summary>
	public void ClearData()
	{
		if(transform != null)
			transform.position = new Vector3(0, 0, 0); //we want the hotspots to occupy the same position in the scene, so that it's easier for us to position them

		drawingPointsList.Clear();
		line.points3.Clear();

		// Gives the collider a fixed three-point triangle rather than an empty array, and marks
		// the mesh for rebuilding on the next Show(true).
		polyColl2D.points = new Vector2[3] {new Vector2(-1000f, -1000f),
			new Vector2(-1000f, -1005f),
			new Vector2(-1005f, -1005f)};
		this.polyColl2D.enabled = true;
		this.updateMesh = true;
	}

	public void SetData(SoundHotspotData blobData, PageSide side)
	{
		this.pageSide = side;
		this.hotspotData = blobData;

		drawingPointsList.Clear();
		// The transform moves to the converted centre first, so that InverseTransformPoint below
		// stores each outline point relative to that centre.
		this.transform.position = ReaderController.Instance.ConvertHotspotPoint (hotspotData.Center, side); //we want the hotspots to occupy the same position in the scene, so that it's easier for us to position them

		Vector2[] points = blobData.PointList.ToArray();
		Vector2[] convertedPoints = new Vector2[points.Length];
		for (int i = 0; i < points.Length; i++)
		{
			convertedPoints[i] = this.transform.InverseTransformPoint (ReaderController.Instance.ConvertHotspotPoint (points [i], this.pageSide));
		}
		polyColl2D.points = convertedPoints;
		updateMesh = true;
	}

	public void Show(bool show, bool animate=false)
	{
		// Rebuilding is deferred to Show so that several data changes cost only one triangulation.
		if (show && updateMesh) {
			PopulateMeshFromCollider ();
		}

		if (animate) {
			if (show) {
				// Fade-in: alpha is set to 0 at once, then the animated SetState tweens the colour
				// up to the colour for the current state.
				var col = HotspotColor;
				col.a = 0f;
				HotspotColor = col;
				meshRend.enabled = show;
				line.active = show;
				SetState (currentHotspotState, true);
			} else {
				// Fade-out tweens only alpha to 0; FadeOutComplete hides the renderer and line
				// when the tween ends.
				var col = HotspotColor;
				col.a = 0f;
				ColorTween = Go.to (this, 0.15f, new GoTweenConfig ()
					.colorProp ("HotspotColor", col)
					.setEaseType (GoEaseType.Linear)
					.onComplete (FadeOutComplete)
				);
			}


		} else {
			meshRend.enabled = show;
			line.active = show;
			SetState (currentHotspotState, false);
		}

	}

	public void PlayAudio()
	{
		if (hotspotData == null) {
			if (Debug.isDebugBuild) Debug.Log ("SoundHotspot: PlayAudio: hotspotData NULL ");
			return;
		}
		if (!string.IsNullOrEmpty (hotspotData.RecordingFileName)) {
			SoundManager.instance.PlaySound (hotspotData.RecordingFileName, this);
		}
	}

	/// <summary>
	/// New state has the priority Recording, then Selected, then PlayingSound, then Normal;
	/// PlayingSound is chosen only when SoundManager reports this hotspot's index as currently
	/// audible. Non-animated calls only snap the scale and redraw; animated calls also stop
	/// playback and play an effect.
	/// </summary>
	public void Select(bool isSelected, bool animate = false, bool isRecording = false)
	{
		if (Debug.isDebugBuild) Debug.Log ("SoundHotspot: Select: " + this.gameObject.name + " ,isSelected: " + isSelected);
		if (isSelected) {
			if (!animate) {
				if (!isRecording)
					transform.localScale = Vector3.one * 1.2f;
				line.Draw3D ();
			} else {
				if (!isRecording) {
					scaleTween = Go.to (transform, 0.2f, new GoTweenConfig ()
						.scale (Vector3.one * 1.2f)
						.setEaseType (GoEaseType.QuadInOut)
						.onUpdate (UpdatingScale)
					);
				}
				// SoundManager.StopSound can call back into Select(false, true, false) on the
				// playing hotspot; SoundManager clears its playing reference first, so that nested
				// call does not loop.
				SoundManager.instance.StopSound ();
				if (isRecording) {
					SoundManager.instance.PlaySfx (SoundManager.SoundEffect.Record);
				} else {
					SoundManager.instance.PlaySfx (SoundManager.SoundEffect.Engage);
				}
			}

		} else {
			if (!animate) {
				transform.localScale = Vector3.one;
				line.Draw3D ();
			} else {
				if (!isRecording) {
					scaleTween = Go.to (transform, 0.2f, new GoTweenConfig ()
						.scale (Vector3.one)
						.setEaseType (GoEaseType.QuadInOut)
						.onUpdate (UpdatingScale)
					);
				}
				SoundManager.instance.StopSound ();
				// Checked before SetState at the end updates currentHotspotState, so Disengage
				// plays only when leaving the Selected state.
				if (currentHotspotState == HotspotState.Selected) {
					SoundManager.instance.PlaySfx (SoundManager.SoundEffect.Disengage);
				}
			}
		}
		HotspotState state = HotspotState.Normal;
		if (isRecording) {
			state = HotspotState.Recording;
		}
		else 
			if (isSelected) {
			state = HotspotState.Selected;
		}
		else if (SoundManager.instance.IsCurrentlyPlaying(this)) {
			state = HotspotState.PlayingSound;
		}
		SetState(state, animate);
	}
		
	public void SetAudioFilename(string fileName) {
		this.hotspotData.RecordingFileName = fileName;
	}

	public string GetAudioFilename() {
		return hotspotData.RecordingFileName;		
	}

	/// <summary>
	/// Starts a new shape: the first point is stored in local space for the collider and in page
	/// coordinates in a fresh SoundHotspotData with an empty recording name.
	/// </summary>
	public void StartDrawing(Vector2 point, PageSide side)
	{
		_isDrawing = true;
		this.pageSide = side;
		drawingPointsList.Clear();
		this.FirstDrawingPoint = transform.InverseTransformPoint(ReaderController.Instance.ConvertHotspotPoint(point, side));
		drawingPointsList.Add(FirstDrawingPoint);

		hotspotData = new SoundHotspotData ();
		hotspotData.PointList = new List<Vector2> ();
		hotspotData.RecordingFileName = string.Empty;
		hotspotData.PointList.Add (point);
	}

	public void AddPoint(Vector2 point, PageSide side) {
		if (!_isDrawing) return;
		hotspotData.PointList.Add (point);

		// Add to drawingPoint List
		Vector2 convertedPoint = transform.InverseTransformPoint (ReaderController.Instance.ConvertHotspotPoint (point, side));
		drawingPointsList.Add(convertedPoint);

		Vector2[] convertedPoints = drawingPointsList.ToArray();
		polyColl2D.points = convertedPoints;

		// If more than four points, start trying to draw
		if (drawingPointsList.Count > 4) {
			updateMesh = true;
			Show (true);
		}
	}

	public void FinishDrawing() //happens on pointer up
	{
		if (!_isDrawing)
			return;

		bool drawDone = false;
		// Kept only with at least four points and when IsValidHotspot finds a 0.3-unit square
		// wholly inside the outline; otherwise the shape is wiped and Show(true) rebuilds the mesh
		// from the fixed triangle set in ClearData.
		if (_isDrawing && drawingPointsList.Count>3 && IsValidHotspot()) {
			drawDone = true;
			HotspotsManager.instance.AddSoundHotspotData (this.hotspotData);

		}
		if (!drawDone) {
			ClearData ();
			Show (true);
		}

		_isDrawing = false;
	}

	/// <summary>
	/// GoKit tweens this by the name "HotspotColor" through colorProp, so renaming the property
	/// breaks every colour tween; each set writes the colour into every mesh vertex and the line,
	/// then redraws the line.
	/// </summary>
	public Color HotspotColor
	{
		get { return _hotspotColor; }
		set {
			_hotspotColor = value;
			if (mesh != null) {
				var colorList = new Color[mesh.vertexCount];
				for (int i = 0; i < colorList.Length; i++) {
					colorList [i] = _hotspotColor;
				}
				mesh.colors = colorList;
				mf.mesh = mesh;
			}
			line.color = _hotspotColor;
			line.Draw3D ();
		}

	}
	#endregion

	#region MonoBehaviour
	private void Start()
	{
		polyColl2D = this.gameObject.GetComponent<PolygonCollider2D> ();
		meshRend = GetComponent<MeshRenderer> ();
		mf = GetComponent<MeshFilter> ();	
		// Outline width is 0.25 cm turned into pixels; welds join segment ends that lie within a
		// quarter of that width.
		float lineWidth = 0.25f * ReaderInteractionController.instance.ScreenPixelsPerCm;
		line = new Vectrosity.VectorLine ("HotspotLine " + this.gameObject.name, new List<Vector3> (), lineTex, lineWidth, Vectrosity.LineType.Continuous, Vectrosity.Joins.Weld);
		line.maxWeldDistance = lineWidth*0.25f;
		line.textureScale = 1f;
		line.color = HotspotsManager.instance.hotspotNormalColor;
		// Drawing relative to this transform lets the outline follow scale tweens, which redraw it
		// in UpdatingScale.
		line.drawTransform=transform;
		// Runs last because ClearData needs line and polyColl2D assigned above.
		ClearData ();
	}

	private void OnDisable()
	{
		// Stops any tween still driving this object once it is disabled.
		if (ColorTween!=null) ColorTween.destroy();
		if (scaleTween!=null) scaleTween.destroy();
		if (hotspotTween!=null) hotspotTween.destroy();
	}

	#endregion

	#region Internals
	/// <summary>
	/// Copies the collider outline into the line as a closed loop, triangulates the same outline
	/// with Triangle.NET and loads the result into the mesh; returns the collider's point count.
	/// </summary>
	private int PopulateMeshFromCollider()
	{
		int pointCount = polyColl2D.GetTotalPointCount ();

		if (mesh == null) {
			mesh = new Mesh();
			mesh.MarkDynamic();
		}
		mesh.Clear();

		Vector2[] points = polyColl2D.points;
		line.points3.Clear ();

		if (points.Length > 1) {
			for (int i = 0; i < points.Length; i++) {
				line.points3.Add (new Vector3 (points [i].x, points [i].y, 0f));
			}
			// Closing edge from the last point back to the first is filled with extra points: a
			// gap of 3.4 rounds to 3, giving count 6, so points at t = 1/6 through 6/6 are added,
			// ending exactly on points[0]. A gap under 0.5 rounds to 0, and points[0] is appended
			// directly.
			float distance = Vector2.Distance (points [points.Length - 1], points [0]);
			int count = Mathf.RoundToInt (distance) * 2;
			if (count > 0) {
				var t = 1f / count;
				for (int i = 0; i < count; i++) {
					var p = Vector2.Lerp (points [points.Length - 1], points [0], t);
					line.points3.Add (new Vector3 (p.x, p.y, 0f));
					t += 1f / count;
				}
			} else {
				line.points3.Add (new Vector3 (points [0].x, points [0].y, 0f));
			}
		}

		TriangleNet.Geometry.InputGeometry polyInput = new TriangleNet.Geometry.InputGeometry (points.Length);
		foreach(Vector2 v2 in points) {
			polyInput.AddPoint(v2.x, v2.y);
		}
		// Segments link each point to the next and the last back to the first, so the
		// triangulation is bounded by the drawn outline.
		for (int i = 0; i < points.Length - 1; i++) {
			polyInput.AddSegment (i, i + 1);
		}
		polyInput.AddSegment (points.Length-1, 0);

		triangleNetMesh.Triangulate (polyInput);

		Vector3[] vertices = new Vector3[triangleNetMesh.Vertices.Count];
		Vector2[] uv = new Vector2[triangleNetMesh.Vertices.Count];
		Vector3[] normals = new Vector3[triangleNetMesh.Vertices.Count];
		int index = 0;
		foreach (TriangleNet.Data.Vertex vertex in triangleNetMesh.Vertices) {
			vertices [index] = new Vector3 ((float)vertex.X, (float)vertex.Y, 0);
			// All normals face -z and every UV is (1,1); colour comes from the per-vertex colours
			// set in HotspotColor.
			normals [index] = new Vector3 (0, 0, -1);
			uv[index] = Vector2.one;
			index++;
		}
		int[] triangles = new int[triangleNetMesh.Triangles.Count * 3];
		index = 0;
		foreach (TriangleNet.Data.Triangle tri in triangleNetMesh.Triangles) {
			// Swapping the first two corners reverses the winding of each triangle as Triangle.NET
			// returns it.
			triangles [index++] = tri.P1;
			triangles [index++] = tri.P0;
			triangles [index++] = tri.P2;
		}
		mesh.vertices = vertices;
		mesh.triangles = triangles;
		mf.mesh = mesh;
		updateMesh = false;
		return pointCount;
	}

	private void UpdatingScale(AbstractGoTween tween)
	{
		line.Draw3D ();
	}

	private void FadeOutComplete(AbstractGoTween tween)
	{
		meshRend.enabled = false;
		line.active = false;
	}
		
	/// <summary>
	/// Any running colour tween is destroyed first, so the newest state wins over an unfinished
	/// fade.
	/// </summary>
	private void SetState(HotspotState state, bool animate=false)
	{
		if (ColorTween != null) ColorTween.destroy();

		var col = HotspotsManager.instance.hotspotNormalColor;
		switch (state) {
		case HotspotState.Normal:
			col = HotspotsManager.instance.hotspotNormalColor;
			break;
		case HotspotState.Selected:
			col = HotspotsManager.instance.selectedHotspotColor;
			break;
		case HotspotState.PlayingSound:
			col = HotspotsManager.instance.playingHotspotColor;
			break;
		case HotspotState.Recording:
			col = HotspotsManager.instance.recordingHotspotColor;
			break;
		default:
			break;
		}

		if (animate) {
			ColorTween = Go.to (this, 0.15f, new GoTweenConfig ()
				.colorProp ("HotspotColor", col)
				.setEaseType (GoEaseType.Linear)
			);
		} else {
			HotspotColor = col;
		}
		currentHotspotState = state;
	}
	#endregion
	#region Delete hotspot animation
	/// <summary>
	/// Only a selected hotspot can be swiped away; any other state leaves it untouched.
	/// </summary>
	public void MoveOffscreenLeft()
	{
		if (currentHotspotState != HotspotState.Selected) {
			return;
		}
		MoveTo (-30f);
	}

	public void MoveOffscreenRight()
	{
		if (currentHotspotState != HotspotState.Selected) {
			return;
		}
		MoveTo (30f);		
	}

	/// <summary>
	/// Deselects, clears the manager's selection and the outline, and disables the collider so the
	/// hotspot can't be tapped while it slides horizontally to xPos over 0.3 s.
	/// </summary>
	private void MoveTo(float xPos)
	{
		Select (false);
		HotspotsManager.instance.SelectedHotspot = null;
		line.points3.Clear ();
		line.Draw3D ();
		SoundManager.instance.PlaySfx (SoundManager.SoundEffect.Delete);
		this.polyColl2D.enabled = false;

		Vector3 newPos = new Vector3 (xPos, transform.position.y, transform.position.z);
		
		hotspotTween = Go.to (transform, 0.3f, new GoTweenConfig ()
			.position (newPos)
			.setEaseType (GoEaseType.QuadInOut)
			.onComplete(OnMoveCompleted)
		);		
	}

	private void OnMoveCompleted(AbstractGoTween tween)
	{
		// Returns the transform to the origin before asking the manager to remove this hotspot's
		// data for its page side.
		transform.position = Vector3.zero;
		HotspotsManager.instance.RemoveSoundHotspotData (this.hotspotData, this.pageSide);
	}
	#endregion
	#region Validation functions
	/// <summary>
	/// Walks a 0.3-unit grid across the collider bounds, from min to max on each axis, and accepts
	/// the shape as soon as one grid square lies fully inside it; this rejects scribbles too thin
	/// to hold such a square.
	/// </summary>
	private bool IsValidHotspot()
	{
		float gridStepSize = 0.3f;

		for (float x=this.polyColl2D.bounds.min.x;x<=this.polyColl2D.bounds.max.x;x+=gridStepSize) {
			for (float y=this.polyColl2D.bounds.min.y;y<=this.polyColl2D.bounds.max.y;y+=gridStepSize) {
				if (PolyContainsSquare (new Vector2(x,y), gridStepSize)) {
					return true;
				}
			}
		}			
		return false;
	}

	/// <summary>
	/// The square is tested only at its four corners against the collider outline, and all four
	/// must be inside.
	/// </summary>
	private bool PolyContainsSquare(Vector2 pointToCheck, float rectSize = 5f) {
		Vector2[] squarePoints = new Vector2[4];
		squarePoints [0] = new Vector2 (pointToCheck.x, pointToCheck.y);
		squarePoints [1] = new Vector2 (pointToCheck.x, pointToCheck.y + rectSize);
		squarePoints [2] = new Vector2 (pointToCheck.x + rectSize, pointToCheck.y + rectSize);
		squarePoints [3] = new Vector2 (pointToCheck.x + rectSize, pointToCheck.y);
		bool allPointsContains = true;
		for (int i=0;i<squarePoints.Length;i++) {
			if (!PolyContainsPoint (this.polyColl2D.points, squarePoints [i])) {
				allPointsContains=false;
				break;
			}
		}
		return allPointsContains;

	}

	/// <summary>
	/// Even-odd ray test: each edge whose y range spans p.y and which crosses to the right of p
	/// flips inside. For the square (0,0),(0,2),(2,2),(2,0) and p=(1,1), only the edge at x=2 lies
	/// right of p, so one flip gives true.
	/// </summary>
	private bool PolyContainsPoint(Vector2[] polyPoints, Vector2 p)
	{
		var j = polyPoints.Length - 1;
		var inside = false;
		for (int i = 0; i < polyPoints.Length; j = i++)
		{   
			// Half-open y ranges count a vertex lying exactly at p.y once, not twice; horizontal
			// edges never pass this test, so the division below never sees a zero denominator.
			if( ((polyPoints[i].y <= p.y && p.y < polyPoints[j].y) || (polyPoints[j].y <= p.y && p.y < polyPoints[i].y)) &&
				(p.x < (polyPoints[j].x - polyPoints[i].x) * (p.y - polyPoints[i].y) / (polyPoints[j].y - polyPoints[i].y) + polyPoints[i].x)) {
				inside = !inside;
			}
		}
		return inside;
	}
	#endregion
}
