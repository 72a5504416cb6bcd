namespace TriangleNet
{
    public enum VertexType
    {
        /// <summary>
        /// Non-boundary, non-segment vertex.
        /// </summary>
        InputVertex, 

        /// <summary>
        /// Boundary vertex that will be constrained into input segments.
        /// </summary>
        SegmentVertex, 

        /// <summary>
        /// Boundary vertex which is not (yet) constrained into input segments.
        /// </summary>
        FreeVertex, 

        /// <summary>
        /// Vertex good for removal - topologically OK to delete.
        /// </summary>
        DeadVertex, 

        /// <summary>
        /// DEBUGGING vertex for tracking.
        /// </summary>
        UndeadVertex, 
    }
}
