/*
 * Deactivates its own object on enable when any ticked flag matches the running platform. Desktop
 * means neither mobile nor WebGL, which includes the editor. iOSOverride targets iPhone alone,
 * whereas ifMobile covers every mobile platform.
 */
using UnityEngine;

public class DisableIf : MonoBehaviour
{
	[SerializeField] private bool ifWebGL;
	[SerializeField] private bool ifMobile;
	[SerializeField] private bool iOSOverride;
	[SerializeField] private bool ifDesktop;

	public void OnEnable()
	{
		if ((ifWebGL && Application.platform == RuntimePlatform.WebGLPlayer)
		    || (ifMobile && Application.isMobilePlatform)
		    || (iOSOverride && Application.platform == RuntimePlatform.IPhonePlayer)
		    || (ifDesktop && !Application.isMobilePlatform && Application.platform != RuntimePlatform.WebGLPlayer))
		{
			gameObject.SetActive(false);
		}
	}
}
