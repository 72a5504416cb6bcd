/*
 * One queued request of AmazonRDSManager for a product or collection by id or store id, with the
 * callback that receives the book data once the back end has answered.
 */
using System;

[Serializable]
public class RequestProductIDWithCallback
{
	public int productID;
	public string appStoreID;
	public string parentCollectionAppStoreID;
	public Action<BookShopData> callBackOnComplete;
	public bool isCollection;
}
