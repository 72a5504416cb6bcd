/*
 * Static time helpers converting between DateTime and Unix epoch seconds or milliseconds, plus a
 * generator of random letter-and-digit strings.
 */
using UnityEngine;
using System;

namespace com.dradanor.utils{
	// Common time functions.
	public class TimeUtils : MonoBehaviour{
		
		// Returns universal time.
		public static string GetUniversalTime(){
		    
			return DateTime.UtcNow.ToString("yyyy/MM/dd HH:mm:ss");
		
		} // end GetUniversalTime
		
		public static DateTime UnixTimeStampToDateTime( double unixTimeStamp )
		{
		    // Unix timestamp is seconds past epoch
		    System.DateTime dtDateTime = new DateTime(1970,1,1,0,0,0,0,System.DateTimeKind.Utc);
		    // The offset is added in UTC and the result is converted to the machine's local time
		    // zone, so 86400 gives one day past the epoch in local time.
		    dtDateTime = dtDateTime.AddSeconds( unixTimeStamp ).ToLocalTime();
		    return dtDateTime;
		}
		
		public static double DateTimeToUnixTimestamp(DateTime dateTime)
		{
		    return (TimeZoneInfo.ConvertTimeToUtc(dateTime) - 
		           new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc)).TotalSeconds;
		}
		
		public static long DateTimeToUnixTimestampMS(DateTime dateTime)
		{
		    // Seconds are scaled to milliseconds and truncated by the cast, so 1.2345 seconds
		    // becomes 1234.
		    return (long)((TimeZoneInfo.ConvertTimeToUtc(dateTime) - 
		           new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc)).TotalSeconds * 1000d);
		}
		
		public static long NumberOfDaysAgoFromTodayTimestampMS(int numberOfDaysAgo)
		{
		    return DateTimeToUnixTimestampMS(DateTime.UtcNow - TimeSpan.FromDays(numberOfDaysAgo));
		}

		// generate random alphanumeric string
		public static void GenerateRandomAlphaNumeric(ref string result, int length) { 
            string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
		    
			char[] stringChars = new char[length];
		    var random = new System.Security.Cryptography.RNGCryptoServiceProvider();
		    byte[] randomBytes = new byte[4];
		    
			for (int i = 0; i < stringChars.Length; i++)
		    {
		        random.GetBytes(randomBytes);
		        // Each character draws four fresh random bytes, reads them as an unsigned integer
		        // and takes it modulo 62 as an index, so a value of 125 picks 'B'.
		        stringChars[i] = chars[(int)(BitConverter.ToUInt32(randomBytes, 0) % (uint)chars.Length)];
		    }
		    
			result = new String(stringChars);
		}
	
	} // end TimeUtils
	
} // end namespace
