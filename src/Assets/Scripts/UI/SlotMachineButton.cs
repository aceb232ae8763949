/*
 * Deactivates itself on enable unless GameMng's client parameters turn SlotMachine on. Otherwise
 * it repeatedly enables bounceThis for 3 seconds and then disables it for a random 5 to 8 seconds,
 * for as long as the object stays active.
 */
using System.Collections;
using UnityEngine;

public class SlotMachineButton : MonoBehaviour
{
    [SerializeField]
    private BounceThis bounceThis;

    private Coroutine bounceCr;

    #region Monobehavior Functions
    protected void OnEnable()
    {
        if (!GameMng.Instance.ClientParameters.SlotMachine)
        {
            gameObject.SetActive(false);
            return;
        }

        Coroutines.SecureStart(Bounce(), ref bounceCr);
    }
    #endregion
    #region Helpers
    private IEnumerator Bounce()
    {
        while (this != null && gameObject != null && gameObject.activeSelf)
        {
            bounceThis.enabled = true;
            yield return new WaitForSeconds(3f);
            // Checked again after the wait, since the object may have been destroyed or
            // deactivated during those 3 seconds.
            if (this != null && gameObject != null && gameObject.activeSelf)
            {
                bounceThis.enabled = false;
            }
            yield return new WaitForSeconds(Random.Range(5f, 8f));
        }
    }
    #endregion
}
