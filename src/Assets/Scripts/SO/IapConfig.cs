/*
 * Inspector-editable asset holding the list of in-app purchase products.
 */
using System;
using UnityEngine;

[Serializable]
[CreateAssetMenu(fileName = "IAPConfig", menuName = "ScriptableObjects/IAPConfig", order = 99)]
public class IAPConfig : ScriptableObject
{
    [Header("IAPs Products")]
    public AcuteProduct[] products;

}
