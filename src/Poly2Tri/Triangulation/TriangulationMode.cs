namespace Poly2Tri.Triangulation {
    public enum TriangulationMode
    {
        /// <summary>
        /// Unconstrained triangulation
        /// 
        /// No triangles are excluded from the result
        /// </summary>
        Unconstrained,
        /// <summary>
        /// Constrained triangulation
        /// 
        /// Triangles are excluded
        /// </summary>
        Constrained,
        /// <summary>
        /// Polygon triangulation
        /// Triangles may be excluded, but not holes
        /// </summary>
        Polygon
    }
}
