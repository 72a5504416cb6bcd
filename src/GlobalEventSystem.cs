using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


/// <summary>
/// Sets a fixed pixelDragThreshold on the event system and keeps it across scenes.
/// </summary>
public class GlobalEventSystem : MonoBehaviour {

    private EventSystem eventSystem;

    private const int ANDROID_DRAG_THRESHOLD = 32;
    private const int IOS_DRAG_THRESHOLD = 32;




    #region Init and Uninit


    //  SINGLETON ACCESS: UnityScene - AccessAsSingleton
    public static GlobalEventSystem Instance { get; private set; }

    void Awake() {

        // Singleton class instantiatio for global access through UnityEventSystem
        if (Instance == null) {

            Instance = this;
            this.eventSystem = base.GetComponent<EventSystem>();

            if (eventSystem != null) {
                eventSystem.pixelDragThreshold = ANDROID_DRAG_THRESHOLD;
            }

            GameObject.DontDestroyOnLoad(gameObject);

        } else {

            Destroy(gameObject);
        }
    }


    #endregion Init and Uninit


}
