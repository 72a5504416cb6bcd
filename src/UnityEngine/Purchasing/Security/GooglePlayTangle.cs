// WARNING: Do not modify! Generated file.

namespace UnityEngine.Purchasing.Security {
    public class GooglePlayTangle
    {
        /// <summary>
        /// Decoded from Base64 once, at first use of the class, and only ever read through Data()
        /// below.
        /// </summary>
        private static byte[] data = System.Convert.FromBase64String("GOOGLE_PLAY_PUBLIC_KEY_TANGLED_DATA");
        private static int[] order = new int[] { 7,4,5,6,4,5,9,12,10,12,12,11,12,13,14 };
        private static int key = 29;

        public static byte[] Data() {
        	// Rebuilds the bytes from all three fields on every call, with no caching.
        	return Obfuscator.DeObfuscate(data, order, key);
        }
    }
}
