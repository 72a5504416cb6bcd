using UnityEngine;

public class ScriptTemplate : MonoBehaviour {

	// Use this for initialization
	void Awake () {
	}

	// Use this for initialization
	void Start () {
	}

}
