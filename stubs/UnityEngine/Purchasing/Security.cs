// Stands in for Unity IAP's receipt security (UnityEngine.Purchasing.Security). There is no store key
// here: Obfuscator.DeObfuscate does not decode (the Tangle data stays as it is), and
// CrossPlatformValidator.Validate always throws IAPSecurityException, so no receipt is ever valid.
using System;

namespace UnityEngine.Purchasing.Security
{
	public static class Obfuscator
	{
		public static byte[] DeObfuscate(byte[] data, int[] order, int key)
		{
			return data;
		}
	}

	public class IAPSecurityException : Exception
	{
		public IAPSecurityException(string message) : base(message)
		{
		}
	}

	public class CrossPlatformValidator
	{
		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
		{
		}

		public IPurchaseReceipt[] Validate(string unityIAPReceipt)
		{
			throw new IAPSecurityException("receipts cannot be checked: no store key here");
		}
	}

	public interface IPurchaseReceipt
	{
		string productID { get; }
		DateTime purchaseDate { get; }
		string transactionID { get; }
	}

	public class GooglePlayReceipt : IPurchaseReceipt
	{
		public string productID { get; }
		public DateTime purchaseDate { get; }
		public string transactionID { get; }
		public int purchaseState { get; }
		public string purchaseToken { get; }
	}
}
