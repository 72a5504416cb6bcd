// The start: stands in for a persistent call saved on a Button's onClick in a scene or prefab (the
// engine stand-in keeps only runtime listeners). Instantiate points a clone's fields at the clone's
// own button and target, so each cell of a list calls its own method. Only the prefab cells need
// it: the console's `call` reaches the single screens' methods.
using UnityEngine;
using UnityEngine.UI;

namespace AppStart
{
	public class SceneCall : MonoBehaviour
	{
		public Button button;
		public MonoBehaviour target;
		public string method;

		void Awake()
		{
			button.onClick.AddListener(() => target.SendMessage(method));
		}

		public static void On(Button button, MonoBehaviour target, string method)
		{
			SceneCall call = button.gameObject.AddComponent<SceneCall>();
			call.button = button;
			call.target = target;
			call.method = method;
		}
	}
}
