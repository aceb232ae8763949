#if !UNITY_WEBGL
using UnityEngine;
using UnityEngine.Purchasing;

#if UNITY_IOS
using TapjoyUnity;
#endif

public class TapjoyMng : MonoBehaviour
{
}
#endif
