using UnityEngine;
using gs.data;

namespace Talrora.IAP
{
    /// <summary>
    /// This class receives messages from the native iOS receipt validation plug-in. 
    /// Game object comingling aside, these messages need to be passed onto the active state.
    /// States will be cumbersome to access on each frame though without singletons; 
    /// thus we create a dedicated singleton game object dedicated to receiving receipt validation messages.
    /// </summary>
	public class iOSReceiptHandler : MonoBehaviour
	{
        /// <summary>
        /// One handler per process; Create reuses it.
        /// </summary>
        private static iOSReceiptHandler instance;

        public System.Action<string, string> PurchaseSucceededCallback;
        
        /// <summary>
        /// Creates a new singleton receipt validation receiver and passes it a delegate to be called when the receipt is legacy-validated.
        /// Subsequent calls will just reset the delegate.
        /// </summary>
        /// <param name="purchaseSucceededCallback">A delegate containing a string returned by the receipt validation plug-in and a product price</param>
        public static void Create(System.Action<string, string> purchaseSucceededCallback)
        {
        	if (instance == null)
        	{
                // Native plug-ins reach a GameObject by its name, so renaming this object stops
                // message delivery.
                GameObject purchaseListenerGO = new GameObject("PurchaseListener");
        		instance = purchaseListenerGO.AddComponent<iOSReceiptHandler>();
        	}
        	
            // Only the latest callback is kept.
            instance.PurchaseSucceededCallback = purchaseSucceededCallback;
        }
        
        /// <summary>
        /// This message is called by the native iOS receipt validation plug-in 
        /// when Apple returns either a non-renewable subscription or a consumable-produce legacy receipt.
        /// </summary>
        /// <param name="data"></param>
        public void PurchaseLegacyReceipt(string data)
        {
            // Splits at the first '|' only, so the rest may still contain '|'. That rest goes as
            // the first argument, and the part before the bar goes as the second.
            string[] receiptAndPrice = data.Split(new char[] { '|' }, 2);
            if (PurchaseSucceededCallback != null)
            {
                PurchaseSucceededCallback(receiptAndPrice[1], receiptAndPrice[0]);
            }
        }
	}
}
