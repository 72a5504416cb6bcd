namespace TriangleNet
{
    internal enum LocateResult
    {
        /// <summary>
        /// The origin is contained in a triangle.
        /// </summary>
        InTriangle,

        /// <summary>
        /// The origin is on an edge.
        /// </summary>
        OnEdge,

        /// <summary>
        /// The origin is on a vertex.
        /// </summary>
        OnVertex,

        /// <summary>
        /// The origin is outside any triangle.
        /// </summary>
        Outside
    }
}
