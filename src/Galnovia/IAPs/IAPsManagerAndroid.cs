/*
 * Google Play version of the manager. A private constructor plus GetInstance make it a lazily
 * created singleton stored in the base class's shared instance field. It refuses restore requests.
 * It overrides the receipt hooks to read the receipt JSON, then parse its Payload string as JSON
 * to get the purchase data and signature for the transaction data.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using PublicKeyConvert;
using System.Security.Cryptography;

namespace Galnovia.IAPs
{
    public class IAPsManagerAndroid:IAPsManager
    {
        /// <summary>
        /// Class used internally to deserialize Receipt's Json data.
        /// </summary>
        [System.Serializable]
        class GoogleJsonReceipt
        {
            public string Payload = string.Empty;
            public string TransactionID = string.Empty;
            public string Store = string.Empty;
        }

        [System.Serializable]
        class GoogleJsonPayload
        {
            public string signature = string.Empty;
            public string json = string.Empty;
        }

        private IAPsManagerAndroid()
        {

        }

        /// <summary>
        /// Returns whatever the shared field already holds, even an object created by another
        /// subclass.
        /// </summary>
        public static IAPsManager GetInstance()
        {
            if (instance == null)
            {
                instance = new IAPsManagerAndroid();
            }
            return instance;
        }

        /// <summary>
        /// Fires restoreFailedEvent instead of throwing like the base version.
        /// </summary>
        public override void RestoreProducts()
        {
            DDebug.LogError("Products shouldn't be restored on Android platform", LogTags.defaultTag);

            if (restoreFailedEvent != null)
            {
                restoreFailedEvent("All products will be restored during next initialization");
            }
        }

        protected override string GetReceiptSignature(string json)
        {
            string signature = string.Empty;
            GoogleJsonReceipt receipt = JsonUtility.FromJson<GoogleJsonReceipt>(json);
            // Payload is itself a JSON string, so it is parsed a second time to reach the
            // signature.
            GoogleJsonPayload payload = JsonUtility.FromJson<GoogleJsonPayload>(receipt.Payload);

            signature = payload.signature;

            return signature;
        }

        protected override string GetReceiptForDDNA(string json)
        {
            string receiptData = string.Empty;
            GoogleJsonReceipt receipt = JsonUtility.FromJson<GoogleJsonReceipt>(json);
            GoogleJsonPayload payload = JsonUtility.FromJson<GoogleJsonPayload>(receipt.Payload);

            receiptData = payload.json;

            return receiptData;
        }
    }
}
