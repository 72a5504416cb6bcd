// 
// Sample code demonstrating how to use IAP functionality
//
using UnityEngine;

namespace UnityEngine.Purchasing
{
    public class DemoInventory : MonoBehaviour
    {
        public void Fulfill(string productId)
        {
            // Matching is exact and case-sensitive, and a null productId also falls to default.
            switch (productId)
            {
                case "100.gold.coins":
                    Debug.Log("You Got Money!");
                    break;
                // Unknown ids are only logged, so the buyer is granted nothing for them.
                default:
                    Debug.Log(string.Format("Unrecognized productId \"{0}\"", productId));
                    break;
            }
        }
    }
}
