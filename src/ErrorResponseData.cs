/*
 * Serializable error payload: one field name paired with its list of failed rules and codes.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class ErrorResponseData{
	public string field;
	public List<ErrorResponseCodeData> errors;
}
[Serializable]
public class ErrorResponseCodeData{
	public string rule;
	public int code;
}
