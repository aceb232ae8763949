/*
 * Holds separate Android and iOS IAP configurations assigned in the inspector.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class PurchaseMng : MonoBehaviour
{
	[SerializeField] private IAPConfig iapConfigAndroid; 
	[SerializeField] private IAPConfig iapConfigIOS; 
}
