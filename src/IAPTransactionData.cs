/*
 * Value struct for one purchase's source, reason, id, receipt and signature. The constructor
 * defaults each field to an empty string, while default(IAPTransactionData) leaves them null.
 */
using UnityEngine;

public struct IAPTransactionData
{
	public string transactionSource;
	public string transactionReason;
	public string transactionID;
	public string receipt;
	public string receiptSignature;
	
	public IAPTransactionData(string transactionSource = "", string transactionReason = "", string transactionID = "", string receipt = "", string receiptSignature= "")
	{
		this.transactionSource = transactionSource;
		this.transactionReason = transactionReason;
		this.receiptSignature = receiptSignature;
		this.receipt = receipt;
		this.transactionID = transactionID;
	}
}
