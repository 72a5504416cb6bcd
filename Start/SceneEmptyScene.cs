// The start: stands in for the app's Unity scene "SceneEmpty", which holds nothing. AppManager
// loads it between the reader and the shop so the reader's objects go before Main loads again.
namespace AppStart
{
	public static class SceneEmptyScene
	{
		public static void Build()
		{
		}
	}
}
