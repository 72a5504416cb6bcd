// Stands in for the Java class com.dradanor.nativemedia.NativePermissions (the maker's Android
// plugin): the microphone permission is granted (a request answers Notify_MicrophonePermissionGranted
// to the GameObject named "NativePermissions"), and the country code is the machine's region.
using System.Globalization;

namespace UnityEngine.Android
{
	internal class NativePermissions : JavaPlugin<NativePermissions>
	{
		private const string UNITY_OBJECT = "NativePermissions";

		internal static bool HasMicrophonePermission()
		{
			return true;
		}

		internal void RequestMicrophonePermission()
		{
			UnityPlayer.UnitySendMessage(UNITY_OBJECT, "Notify_MicrophonePermissionGranted", "");
		}

		/// <summary>The two-letter region of the machine's culture; "" when it names no region (as Java's Locale).</summary>
		internal static string GetCountryCode()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			if (culture.IsNeutralCulture || culture.Name.Length == 0) return string.Empty;
			return new RegionInfo(culture.Name).TwoLetterISORegionName;
		}
	}
}
