using UnityEngine;

/// <summary>
/// Keeps the attached game object alive across scene loads.
/// </summary>
public class DontDestroyObject : MonoBehaviour
{
	void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}
}
