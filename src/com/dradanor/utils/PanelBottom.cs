/*
 * Records the bottom panel's screen position with the canvas scaler resolution and scale factor,
 * all obtained through UIUtils, for other code to read from the static Instance. Awake sets up the
 * canvas references and reads the scaler values, Start computes the first position, and later size
 * changes refresh all three at most once every 0.5 seconds.
 */
using UnityEngine;

namespace com.dradanor.utils
{
    public class PanelBottom : MonoBehaviour
    {
        public static PanelBottom Instance { get; private set; }

        public Vector2              panelBottomPos = new Vector2();
        public Vector2              canvasScalerResolution = new Vector2();
        public Vector2              canvasScalerFactor = new Vector2();

        private const float         TIME_BETWEEN_REFRESHES = 0.5f;

        private Transform           thisTransform = null;
        private float               timeBeforeNextRefresh = 0;
        private bool                debugEnable = false;

        public Vector2 GetPanelBottomPosition()
        {
            return panelBottomPos;
        }

        private void OnRectTransformDimensionsChange()
        {
            // A duplicate never stores its transform, so the null check stops it from refreshing
            // while it is being destroyed.
            if (timeBeforeNextRefresh < Time.time && thisTransform != null)
            {
                if (Debug.isDebugBuild && debugEnable)
                {
                    Debug.Log (gameObject.name + " : OnRectTransformDimensionsChange: ");
                }


                timeBeforeNextRefresh = Time.time + TIME_BETWEEN_REFRESHES;

                canvasScalerResolution = UIUtils.GetCanvasScalerResolution();
                canvasScalerFactor = UIUtils.GetCanvasScreenScaleFactor();
                // TransformPoint of the zero vector gives the panel's own origin in world space,
                // which is then turned into a screen point.
                panelBottomPos = UIUtils.WorldToScreenPoint(thisTransform.TransformPoint(Vector3.zero));
            }
        }

        void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                // The parent is kept across scene loads, so the panel's whole container persists,
                // not just this object.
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
            panelBottomPos = UIUtils.WorldToScreenPoint(thisTransform.TransformPoint(Vector3.zero));
        }
    }
}
