/*
 * Points a Canvas at the shared global camera in Start, after Awake has run, using this object's
 * own Canvas when none is assigned.
 */
using UnityEngine;


public class InitialiseWithGlobalCamera : MonoBehaviour {

    public Canvas canvas;

    void Awake(){
        
        if ( this.canvas == null ) {
            this.canvas = gameObject.GetComponent<Canvas> ( );
        }

    }

	void Start () {
        if ( GlobalMainCamera.Instance != null ) {
            this.canvas.worldCamera = GlobalMainCamera.Instance.GlobalCamera;
        }

	}

}
