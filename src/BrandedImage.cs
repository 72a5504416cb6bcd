/*
 * Exposes one UI Image reference for other code to assign and read.
 */
using UnityEngine;
using UnityEngine.UI;

public class BrandedImage : MonoBehaviour
{
    public Image image;
}
