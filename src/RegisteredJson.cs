/*
 * Holds a registered user's record; ConvertNullTexts turns string fields whose text is "null", in
 * any case, into empty strings.
 */
using System;
using UnityEngine;

[Serializable]
public class RegisteredJson{
	public string id;
	public string email_address;
	public string first_name;
	public string last_name;
	public bool subscribed;
	public string created_at;

	/// <summary>
	/// Every string field must be non-null, or ToLower throws; "NULL" becomes empty, while
	/// subscribed is left as it is.
	/// </summary>
	public void ConvertNullTexts(){
		if(id.ToLower().Equals("null")){
			id = string.Empty;
		}
		if(email_address.ToLower().Equals("null")){
			email_address = string.Empty;
		}
		if(first_name.ToLower().Equals("null")){
			first_name = string.Empty;
		}
		if(last_name.ToLower().Equals("null")){
			last_name = string.Empty;
		}
		if(created_at.ToLower().Equals("null")){
			created_at = string.Empty;
		}
	}
}
