/*
 * Static UI helpers that find a canvas, either the one passed in or a scene object named
 * MenuCanvas, cache its Canvas and CanvasScaler in static fields, and derive scale factors and
 * screen or canvas positions from them. The scale and canvas getters run the lookup only on their
 * first call, gated by initialisedOnce; after that a different canvas argument is ignored unless
 * SetupCanvasReferences is called directly.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace com.dradanor.utils{
	// Common UI functions.
	public class UIUtils : MonoBehaviour{
		
		public static GameObject canvasGO = null;
		public static Canvas canvas;
		public static CanvasScaler canvasScaler;
		
		static bool initialisedOnce; // dirty logic to set up all canvas references just once - if ever we change cameras we will need to force update
		
		/// <summary>
		/// Checks if GameObject is fully visible.
		/// </summary>
		/// <returns><c>true</c>, if fully visible was ised, <c>false</c> otherwise.</returns>
		/// <param name="topLeftMarker">Top left marker object.</param>
		/// <param name="bottomRightMarker">Bottom right marker object.</param>
		public static bool IsFullyVisible(GameObject topLeftMarker, GameObject bottomRightMarker){
			bool ret = false;
			
			Rect screenRect = new Rect(0,0,Screen.width, Screen.height);
			// With no camera the marker positions are treated as already in screen pixels, as on
			// an overlay canvas.
			Vector2 topLeft = WorldToScreenPoint(topLeftMarker.transform.TransformPoint(Vector3.zero)); 
			Vector2 bottomRight = WorldToScreenPoint(bottomRightMarker.transform.TransformPoint(Vector3.zero)); 
			
			if(screenRect.Contains(topLeft) && screenRect.Contains(bottomRight)){
				ret = true;
			}
			return ret;
		} // end IsFullyVisible
		
		public static Vector2 ScaledScreenSize{ get; private set; }
		
		public static Vector2 GetCanvasScalerResolution(GameObject canvasGO = null){
			Vector2 scaledScreenResolution = Vector2.zero;
			
			if(!initialisedOnce){
				SetupCanvasReferences(true, canvasGO);
			}
			
			if(canvasScaler != null){
				// When no scaler is found the result stays zero and ScaledScreenSize keeps its
				// last value.
				ScaledScreenSize = scaledScreenResolution = canvasScaler.referenceResolution;
			}
			
			return scaledScreenResolution;
		}
		
		public static Vector2 GetCanvasScreenScaleFactor(GameObject refCanvasGO = null){
			
			if(!initialisedOnce){
				SetupCanvasReferences(true, refCanvasGO);
			}
			
			if(canvasScaler != null){
				// Reference size divided by actual screen size: a 1920 by 1080 reference on a 960
				// by 540 screen gives (2, 2).
				return new Vector2(canvasScaler.referenceResolution.x/Screen.width,canvasScaler.referenceResolution.y/Screen.height);
			}
			else{
				Debug.LogWarning("UIUtils: GetCanvasScreenScaleFactor() canvasScaler not set up");
				return Vector2.one;
			}
		}
		
		public static float GetCanvasScaleFactor(GameObject refCanvasGO = null){
			
			if(!initialisedOnce){
				SetupCanvasReferences(true, refCanvasGO);
			}
			
			if(canvasScaler != null){
				return canvas.scaleFactor;
			}
			else{
				Debug.LogWarning("UIUtils: GetCanvasScaleFactor() canvasScaler not set up");
				return 1f;
			}
		}
		
		public static Vector2 WorldToScreenPoint(Vector3 worldPosition){
			return RectTransformUtility.WorldToScreenPoint(null, worldPosition);
		}
		
		// converts world position to UI based world position
		public static Vector2 WorldToCanvas(Vector3 world_position, GameObject refCanvasGO = null, Camera camera = null){
			
			if(!initialisedOnce){
				SetupCanvasReferences(true, refCanvasGO);
			}
			
			if(camera == null){
				camera = Camera.main;
			}
			
			Vector2 viewPortPosition = camera.WorldToViewportPoint(world_position);
			
			var canvasRect = canvas.GetComponent<RectTransform>();
			// Viewport coordinates run 0 to 1, so scaling by the canvas size and subtracting half
			// re-centres them on the canvas middle: viewport (0.75, 0.5) on a 1920 by 1080 canvas
			// gives (480, 0).
			return new Vector2(
				((viewPortPosition.x*canvasRect.sizeDelta.x)-(canvasRect.sizeDelta.x*0.5f)),
				((viewPortPosition.y*canvasRect.sizeDelta.y)-(canvasRect.sizeDelta.y*0.5f)));
		}
		
		public static void SetupCanvasReferences(bool forceUpdate = true, GameObject refCanvasGO = null){
			
			if(forceUpdate || (canvas == null)){
				if(refCanvasGO == null){
					canvasGO = GameObject.Find("MenuCanvas");
				}
				else{
					canvasGO = refCanvasGO;
				}
				
				if(canvasGO != null){
					canvas = canvasGO.GetComponent<Canvas>();
				}
				else{
					Debug.LogWarning("UIUtils: GetCanvasScreenScaleFactor() canvasGO is null");
				}
			}
			
			if(forceUpdate || (canvasScaler == null)){
				if(canvas != null){
					// The scaler is read from whichever canvas is cached; with none, the previous
					// scaler stays.
					canvasScaler = canvas.GetComponent<CanvasScaler>();
				}
				else{
					Debug.LogWarning("UIUtils: GetCanvasScreenScaleFactor() canvas is null");
				}
			}
			// Set even when lookups fail, so the getters never repeat the lookup on their own,
			// even if it found nothing.
			initialisedOnce = true;
		} // end SetupCanvasReferences
		
	} // end UIUtils
	
} // end namespace
