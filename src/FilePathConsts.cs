using UnityEngine;

/// <summary>
/// Helper string constants for accessing file path, e.g. streaming assets.
///
/// Helps to remove repeated string builds.
/// </summary>
public class FilePathConsts : MonoBehaviour
{
	public const string folderSeparator		= "/";
	public const string strFile				= "file://";
	public const string folderContent		= "/content";
	public const string folderProducts		= "/products";
	public const string strPNG				= ".png";
}
