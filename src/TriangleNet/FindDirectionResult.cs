namespace TriangleNet
{
    internal enum FindDirectionResult
    {
        /// <summary>
        /// The origin is contained in a triangle.
        /// </summary>
        Within,

        /// <summary>
        /// The origin is on the left edge.
        /// </summary>
        Leftcollinear,

        /// <summary>
        /// The origin is on the right edge.
        /// </summary>
        Rightcollinear
    }    
}
