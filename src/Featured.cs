/*
 * One entry of the back end's featured list (the shop's banner): its id and name, the preview image
 * shown in the banner, a link, the product it points at, what a tap does and its place in the list.
 * AmazonRDSManager makes one from each element of the reply with CreateFromJSON; the JSON it gets
 * carries every value as text, and a JSON null as the text "null", which ConvertNullTexts clears.
 */
using System;
using UnityEngine;

[Serializable]
public class Featured
{
	public int id;
	public string name;
	public string preview;
	public string url;
	public int product_id;
	public string action;
	public int display_order;

	public static Featured CreateFromJSON(string jsonString)
	{
		return JsonUtility.FromJson<Featured>(jsonString);
	}

	public void ConvertNullTexts()
	{
		name = NullTextToEmpty(name);
		preview = NullTextToEmpty(preview);
		url = NullTextToEmpty(url);
		action = NullTextToEmpty(action);
	}

	private static string NullTextToEmpty(string text)
	{
		if (text == null || text.ToLower().Equals("null"))
		{
			return string.Empty;
		}
		return text;
	}
}
