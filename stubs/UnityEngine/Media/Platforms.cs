// Stand-in for the UnityEngine.SocialPlatforms and UnityEngine.Analytics namespaces: the code names them in `using` lines and calls
// nothing in them, so each holds one of Unity's types to exist.
namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser { }
}

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok }
}
