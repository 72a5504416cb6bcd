// Stand-in for Triangle.NET's old API (the mesh generator SoundHotspot fills its hotspots with):
// Mesh.Triangulate(InputGeometry) triangulates the polygon the input's points and segments outline,
// handing the work on to the Poly2Tri.NetStandard2 package. Vertices are the input points in id
// order; each Triangle gives the ids of its corners, counter-clockwise.
// The first commit's TriangleNet/*.cs enums are fragments of the same library.
using System;
using System.Collections.Generic;

namespace TriangleNet.Geometry
{
	public class InputGeometry
	{
		internal readonly List<TriangleNet.Data.Vertex> points;
		internal readonly List<KeyValuePair<int, int>> segments = new List<KeyValuePair<int, int>>();

		public InputGeometry(int capacity)
		{
			points = new List<TriangleNet.Data.Vertex>(capacity);
		}

		public void AddPoint(double x, double y)
		{
			points.Add(new TriangleNet.Data.Vertex(x, y));
		}

		public void AddSegment(int p0, int p1)
		{
			segments.Add(new KeyValuePair<int, int>(p0, p1));
		}
	}
}

namespace TriangleNet.Data
{
	public class Vertex
	{
		public Vertex(double x, double y)
		{
			X = x;
			Y = y;
		}

		public double X { get; }
		public double Y { get; }
	}

	public class Triangle
	{
		public Triangle(int p0, int p1, int p2)
		{
			P0 = p0;
			P1 = p1;
			P2 = p2;
		}

		public int P0 { get; }
		public int P1 { get; }
		public int P2 { get; }
	}
}

namespace TriangleNet.Tools
{
	// Triangle.NET's mesh statistics; SoundHotspot only declares a field of this type.
	public class Statistic
	{
	}
}

namespace TriangleNet
{
	public class Mesh
	{
		readonly List<Data.Vertex> vertices = new List<Data.Vertex>();
		readonly List<Data.Triangle> triangles = new List<Data.Triangle>();

		public ICollection<Data.Vertex> Vertices
		{
			get { return vertices; }
		}

		public ICollection<Data.Triangle> Triangles
		{
			get { return triangles; }
		}

		/// <summary>Triangulates the inside of the polygon the segments outline (a closed ring of points).
		/// Where Poly2Tri cannot triangulate the outline (it crosses itself), a fan of triangles from
		/// its first point fills it instead.</summary>
		public void Triangulate(Geometry.InputGeometry input)
		{
			vertices.Clear();
			triangles.Clear();
			vertices.AddRange(input.points);

			var ring = Ring(input);
			if (ring.Count < 3) return;
			var corners = Poly2TriCorners(input, ring);
			if (corners == null)
			{
				// an outline that crosses itself: a fan from its first point covers what it encloses
				corners = new List<int>();
				for (int i = 1; i + 1 < ring.Count; i++)
				{
					corners.Add(ring[0]);
					corners.Add(ring[i]);
					corners.Add(ring[i + 1]);
				}
			}
			for (int i = 0; i + 2 < corners.Count; i += 3)
			{
				AddTriangle(corners[i], corners[i + 1], corners[i + 2]);
			}
		}

		// The ids of each triangle's corners from Poly2Tri, or null when it cannot triangulate the outline
		// (it throws, or leaves triangles on its own helper points).
		static List<int> Poly2TriCorners(Geometry.InputGeometry input, List<int> ring)
		{
			var ids = new Dictionary<Poly2Tri.TriangulationPoint, int>();
			var outline = new List<Poly2Tri.PolygonPoint>();
			foreach (int id in ring)
			{
				var point = new Poly2Tri.PolygonPoint(input.points[id].X, input.points[id].Y, id);
				ids[point] = id;
				outline.Add(point);
			}
			var corners = new List<int>();
			try
			{
				var polygon = new Poly2Tri.Polygon(outline);
				Poly2Tri.P2T.Triangulate(polygon);
				foreach (var triangle in polygon.Triangles)
				{
					for (int k = 0; k < 3; k++)
					{
						int id;
						if (!ids.TryGetValue(triangle.Points[k], out id)) return null;
						corners.Add(id);
					}
				}
			}
			catch (Exception)
			{
				return null;
			}
			return corners.Count > 0 ? corners : null;
		}

		// keeps the corners counter-clockwise, as Triangle.NET gives them
		void AddTriangle(int a, int b, int c)
		{
			var pa = vertices[a];
			var pb = vertices[b];
			var pc = vertices[c];
			double cross = (pb.X - pa.X) * (pc.Y - pa.Y) - (pb.Y - pa.Y) * (pc.X - pa.X);
			triangles.Add(cross >= 0 ? new Data.Triangle(a, b, c) : new Data.Triangle(a, c, b));
		}

		// The point ids in outline order, following the segments from the first one; without a
		// single closed ring, every point in id order. Repeated points are left out.
		static List<int> Ring(Geometry.InputGeometry input)
		{
			var next = new Dictionary<int, int>();
			foreach (var segment in input.segments)
			{
				next[segment.Key] = segment.Value;
			}
			var ring = new List<int>();
			if (input.segments.Count > 0)
			{
				int start = input.segments[0].Key;
				int id = start;
				var seen = new HashSet<int>();
				while (next.ContainsKey(id) && seen.Add(id))
				{
					ring.Add(id);
					id = next[id];
				}
				if (id != start || ring.Count != input.segments.Count) ring.Clear();
			}
			if (ring.Count == 0)
			{
				for (int i = 0; i < input.points.Count; i++) ring.Add(i);
			}
			var seenPoints = new HashSet<KeyValuePair<double, double>>();
			var result = new List<int>();
			foreach (int id in ring)
			{
				if (seenPoints.Add(new KeyValuePair<double, double>(input.points[id].X, input.points[id].Y))) result.Add(id);
			}
			return result;
		}
	}
}
