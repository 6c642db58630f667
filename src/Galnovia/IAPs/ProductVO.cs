/*
 * Plain data holders for in-app purchases. StoreItemVO carries a store listing's price strings and
 * item id. ProductVO names a product with a consumable flag and source and reason tags; consumable
 * defaults to true and the tags to empty strings.
 */
using UnityEngine;

namespace Galnovia.IAPs
{
	public class StoreItemVO
	{
		
		public string price = string.Empty;
		public string currencySymbol = string.Empty;
		public string formattedPrice = string.Empty;
		public string currencyCode = string.Empty;
		
		public string itemID = string.Empty;
		
	}
	
	public class ProductVO 
	{
		public string transactionReason = string.Empty;
		public string transactionSource = string.Empty;
		public bool consumable = true;
		public string itemID = string.Empty;
		
		public ProductVO(string id, bool consumable = true, string transactionSource = "", string transactionReason = "" )
		{
			this.itemID = id;
			this.consumable = consumable;
			this.transactionSource = transactionSource;
			this.transactionReason = transactionReason;
		}
	}
}
