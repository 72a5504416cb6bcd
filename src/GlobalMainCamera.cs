/*
 * Keeps the first instance as a singleton that survives scene loads and exposes its Camera
 * component; any later copy destroys its own GameObject in Awake.
 */
using UnityEngine;


public class GlobalMainCamera : MonoBehaviour {


	//  SINGLETON ACCESS: UnityScene - AccessAsSingleton
	public static GlobalMainCamera Instance { get; private set;}

    public Camera GlobalCamera { get; private set; }


	void Awake () {

		if (Instance == null) {

			Instance = this;
            this.GlobalCamera = GetComponent<Camera>();

            GameObject.DontDestroyOnLoad ( gameObject );

		} else {

			Destroy ( gameObject );
		}
	}

}
