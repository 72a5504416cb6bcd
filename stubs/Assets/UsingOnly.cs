// Stand-ins for third-party namespaces and types the first commit names but does not use:
// - Arebis.StateMachine (a state machine library), Dimmyscripts.PopupNotifications (a popup asset),
//   com.amazon.device.iap.cpt (Amazon's in-app purchasing plugin): named only in `using` lines.
// - PreviewLabs.PlayerPrefs (PreviewLabs' PlayerPrefs replacement): only the target of a `using` alias
//   in AbstractShopScreen.cs, which calls nothing on it.
// - Poly2Tri.Triangulation.Delaunay: named in `using` lines of the Poly2Tri/TMeshRenderer fragments; the
//   types they use (TriangulationPoint, DelaunayTriangle, TriangulationContext) come from the
//   Poly2Tri.NetStandard2 package (namespace Poly2Tri, which encloses the fragments' namespace).
// - TMeshRenderer.Core.RenderData (the mesh data Triangle.NET's renderer draws): only a parameter type
//   of the IMeshRenderer fragment, which nothing implements.

namespace Arebis.StateMachine
{
}

namespace Dimmyscripts.PopupNotifications
{
}

namespace com.amazon.device.iap.cpt
{
}

namespace PreviewLabs
{
	public static class PlayerPrefs
	{
	}
}

namespace Poly2Tri.Triangulation.Delaunay
{
}

namespace TMeshRenderer.Core
{
	public class RenderData
	{
	}
}
