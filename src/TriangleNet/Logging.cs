namespace TriangleNet
{
    public enum NodeNumbering
    {
        None,
        Linear,
        CuthillMcKee
    }

    /// <summary>
    /// Triangulation algorithm type.
    /// </summary>
    public enum TriangulationAlgorithm
    {
        /// <summary>
        /// Dwyer's algorithm.
        /// </summary>
        Dwyer,

        /// <summary>
        /// Incremental algorithm.
        /// </summary>
        Incremental,

        /// <summary>
        /// Sweepline algorithm.
        /// </summary>
        SweepLine
    }
}
