/*
 * The app's analytics events: a book that failed (download, unzip, thumbnail), a page image that
 * failed to load, and how much of a book was read when it was closed. No analytics service is
 * linked into this build, so each event is written to the log.
 */
using UnityEngine;

public static class GameAnalytics
{
	public static void LogBookError(string bookName, string errorType)
	{
		if (Debug.isDebugBuild) Debug.Log("GameAnalytics: BookError: " + bookName + " , " + errorType);
	}

	public static void LogPageError(string bookName, string pageFilename)
	{
		if (Debug.isDebugBuild) Debug.Log("GameAnalytics: PageError: " + bookName + " , " + pageFilename);
	}

	public static void LogBookPercentageRead(string bookName, int percentageRead)
	{
		if (Debug.isDebugBuild) Debug.Log("GameAnalytics: BookPercentageRead: " + bookName + " , " + percentageRead);
	}
}
