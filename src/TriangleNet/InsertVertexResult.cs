namespace TriangleNet
{
    internal enum InsertVertexResult
    {
        /// <summary>
        /// The vertex has been inserted.
        /// </summary>
        Successful,

        /// <summary>
        /// The vertex insertion violates the Delaunay property.
        /// </summary>
        Encroaching,

        /// <summary>
        /// The vertex insertion modifies the boundary of the triangulation.
        /// </summary>
        Violating,

        /// <summary>
        /// The vertex has been rejected, since it is a duplicate.
        /// </summary>
        Duplicate
    }
}
