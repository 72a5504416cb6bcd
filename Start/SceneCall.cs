// The start: stands in for a persistent call saved on a Button's onClick in a scene or prefab (the
// engine stand-in keeps only runtime listeners): a tap on the button calls the target's method,
// with the one argument the scene stores when it has one (e.g. ShowResetOptions(true)).
// Instantiate points a clone's fields at the clone's own button and target, so each cell of a
// list calls its own method.
using UnityEngine;
using UnityEngine.UI;

namespace AppStart
{
	public class SceneCall : MonoBehaviour
	{
		public Button button;
		public MonoBehaviour target;
		public string method;
		public string argument;

		void Awake()
		{
			button.onClick.AddListener(() => target.SendMessage(method, string.IsNullOrEmpty(argument) ? null : argument));
		}

		public static void On(Button button, MonoBehaviour target, string method, string argument = null)
		{
			SceneCall call = button.gameObject.AddComponent<SceneCall>();
			call.button = button;
			call.target = target;
			call.method = method;
			call.argument = argument;
		}
	}
}
