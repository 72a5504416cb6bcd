/*
 * The app's own record, kept by AppManager in a file under the data path: the install's id and the
 * current and previous version and build.
 */
using System;

[Serializable]
public class AppEntity
{
	public string uuid;
	public string version;
	public string buildNumber;
	public string previousVersion;
	public string previousBuildNumber;
}
