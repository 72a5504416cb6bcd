/*
 * The app's colour scheme: the book cell button states, the menu bar and menu buttons, the product
 * screen background and the account screens' buttons and texts.
 */
using UnityEngine;

public static class AppColours
{
	// Book cell button states
	public static Color colorButtonColor = new Color32(255, 255, 255, 255);
	public static Color colorButtonDownload = new Color32(0, 160, 223, 255);
	public static Color colorButtonUnavailable = new Color32(170, 170, 170, 255);
	public static Color colorButtonView = new Color32(236, 0, 140, 255);
	public static Color colorButtonRead = new Color32(122, 193, 67, 255);
	public static Color colorButtonDelete = new Color32(237, 28, 36, 255);
	public static Color colorButtonError = new Color32(237, 28, 36, 255);
	public static Color colorButtonDownloadQueue = new Color32(247, 148, 29, 255);

	// Menu bar and menu buttons
	public static Color colorMenuBar = new Color32(0, 160, 223, 255);
	public static Color colorMenuTitle = new Color32(255, 255, 255, 255);
	public static Color selectedColor = new Color32(255, 242, 0, 255);
	public static Color pink = new Color32(236, 0, 140, 255);
	public static Color blue = new Color32(0, 160, 223, 255);

	public static Color productScreenBackground = new Color32(240, 240, 240, 255);

	// Account screens
	public static Color green = new Color32(122, 193, 67, 255);
	public static Color colorDarkGrey = new Color32(88, 89, 91, 255);
	public static Color white = new Color32(255, 255, 255, 255);
	public static Color colorButtonTextGrey = new Color32(188, 190, 192, 255);
	public static Color red = new Color32(237, 28, 36, 255);
}
