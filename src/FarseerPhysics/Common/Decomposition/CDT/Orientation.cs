/*
 * Winding result for three points: clockwise, counterclockwise, or on one line.
 */
using FarseerPhysics.Common.Decomposition.CDT;


namespace FarseerPhysics.Common.Decomposition.CDT
{
    /// <summary>
    /// Orientation
    /// </summary>
    public enum Orientation
    {
        CW,
        CCW,
        Collinear
    }
}
