// Stand-in for Vectrosity (Starscene Software's line drawing asset): a VectorLine keeps its points
// (name, texture, width and joins are not kept: nothing is rendered here); Draw3D works out where the
// points lie in the world through drawTransform.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
	public enum LineType
	{
		Continuous
	}

	public enum Joins
	{
		Weld
	}

	public class VectorLine
	{
		public List<Vector3> points3;
		public float maxWeldDistance;
		public float textureScale;
		public Color color = Color.white;
		public Transform drawTransform;
		public bool active = true;

		readonly List<Vector3> drawnPoints = new List<Vector3>();

		public VectorLine(string name, List<Vector3> points, Texture texture, float width, LineType lineType, Joins joins)
		{
			this.points3 = points;
		}

		/// <summary>Draws the line: its points in world space, or none when it is not active.</summary>
		public void Draw3D()
		{
			drawnPoints.Clear();
			if (!active) return;
			foreach (var point in points3)
			{
				drawnPoints.Add(drawTransform != null ? drawTransform.TransformPoint(point) : point);
			}
		}
	}
}
