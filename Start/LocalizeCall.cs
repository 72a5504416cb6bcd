// The start: stands in for the callback of an I2 Localize component saved in a scene (the engine
// stand-in has no inspector data): while its object is enabled, each change of language calls the
// target's method, as the menu bar title's Localize calls ShopController.OnLocalisationEvent.
using I2.Loc;
using UnityEngine;

namespace AppStart
{
	public class LocalizeCall : MonoBehaviour
	{
		public MonoBehaviour target;
		public string method;

		void OnEnable()
		{
			LocalizationManager.OnLocalizeEvent += Call;
		}

		void OnDisable()
		{
			LocalizationManager.OnLocalizeEvent -= Call;
		}

		void Call()
		{
			target.SendMessage(method);
		}

		public static void On(GameObject go, MonoBehaviour target, string method)
		{
			LocalizeCall call = go.AddComponent<LocalizeCall>();
			call.target = target;
			call.method = method;
		}
	}
}
