/*
 * Contract for a mesh view with voronoi and region toggles, zooming at a point, resize handling,
 * setup and data input.
 */
using Poly2Tri.Triangulation;
using UnityEngine;

using Poly2Tri.Triangulation.Delaunay;

namespace TMeshRenderer.Core
{
    public interface IMeshRenderer {
        bool ShowVoronoi { get; set; }
        bool ShowRegions { get; set; }

        void Zoom(float x, float y, int delta);

        void HandleResize();

        void Initialize();
        void SetData(RenderData data);
    }
}
