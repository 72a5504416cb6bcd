// Stands in for Unity IAP's UnityEngine.Purchasing.Extension namespace: the purchasing module type
// that ConfigurationBuilder.Instance takes.
namespace UnityEngine.Purchasing.Extension
{
	public interface IPurchasingModule
	{
	}
}
