/*
 * Tracks the top panel's screen position together with the canvas scaler resolution and scale
 * factor, fetched through UIUtils and read by others via the static Instance. Awake prepares the
 * canvas references and scaler values, Start takes the first position, and rect size changes
 * refresh everything, throttled to once per 0.5 seconds.
 */
using UnityEngine;

namespace com.dradanor.utils
{
    public class PanelTop : MonoBehaviour
    {
        public static PanelTop Instance { get; private set; }

        public Vector2              panelTopPos = new Vector2();
        public Vector2              canvasScalerResolution = new Vector2();
        public Vector2              canvasScalerFactor = new Vector2();

        private const float         TIME_BETWEEN_REFRESHES = 0.5f;

        private Transform           thisTransform = null;
        private float               timeBeforeNextRefresh = 0;
        private bool                debugEnable = false;

        public Vector2 GetPanelTopPosition()
        {
            return panelTopPos;
        }

        private void OnRectTransformDimensionsChange()
        {
            // A destroyed duplicate leaves thisTransform null, so this check keeps it from
            // refreshing.
            if (timeBeforeNextRefresh < Time.time && thisTransform != null)
            {
                if (Debug.isDebugBuild && debugEnable)
                {
                    Debug.Log (gameObject.name + " : OnRectTransformDimensionsChange: ");
                }


                timeBeforeNextRefresh = Time.time + TIME_BETWEEN_REFRESHES;

                canvasScalerResolution = UIUtils.GetCanvasScalerResolution();
                canvasScalerFactor = UIUtils.GetCanvasScreenScaleFactor();
                // The world position of the panel's origin is converted to a screen point.
                panelTopPos = UIUtils.WorldToScreenPoint(thisTransform.TransformPoint(Vector3.zero));
            }
        }

        void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                // Persisting the parent keeps the panel's container alive across scene loads along
                // with this object.
                DontDestroyOnLoad(gameObject.transform.parent);

                UIUtils.SetupCanvasReferences();
                canvasScalerResolution = UIUtils.GetCanvasScalerResolution();
                canvasScalerFactor = UIUtils.GetCanvasScreenScaleFactor();

                thisTransform = transform;
            }
            else
            {
                Destroy(gameObject);
            }
        }

        void Start()
        {
            panelTopPos = UIUtils.WorldToScreenPoint(thisTransform.TransformPoint(Vector3.zero));
        }
    }
}
