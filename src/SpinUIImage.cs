/*
 * Spins this RectTransform about its z axis each frame at rotationSpeed degrees per second, and
 * lets callers fade overlayImage through SetAlpha.
 */
using UnityEngine;

[RequireComponent(typeof(UnityEngine.UI.Image))]
public class SpinUIImage : MonoBehaviour {
	
	public UnityEngine.UI.Image overlayImage;
	public float rotationSpeed = 10f;
	
	private RectTransform rt;
	
	private float zRotation;

	// Use this for initialization
	void Awake () 
	{
		rt = this.GetComponent<RectTransform>();
	}
	
	public void SetAlpha(float alpha = 1f)
	{
		Color c = overlayImage.color;
		c.a = alpha;
		overlayImage.color = c;
	}
	
	// Update is called once per frame
	void Update () 
	{
		// zRotation keeps growing without wrapping; at the default speed of 10, a full turn takes
		// 36 seconds.
		zRotation += Time.deltaTime * rotationSpeed;
		rt.rotation = Quaternion.Euler(0f, 0f, zRotation);		
	}
}
