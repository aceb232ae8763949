/*
 * Flashes a light at random intervals while the object is active. After waiting 0.5 to 10 seconds
 * it tilts the light to a random angle and shows it for 0.1 seconds, with an optional sound, then
 * hides it. The coroutine starts on enable and stops on disable.
 */
using UnityEngine;
using System.Collections;

public class ThunderLight : MonoBehaviour
{
    #region Variables
    [SerializeField] private Light thunderLight;
    [SerializeField] private string thunderSoundName = "";

    private Coroutine spawnThunderCr = null;
    #endregion

    #region Built-In
    protected void OnEnable()
    {
        Coroutines.SecureStart(SpawnThunder(), ref spawnThunderCr);
    }

    protected void OnDisable()
    {
        Coroutines.SecureStop(ref spawnThunderCr);
    }
    #endregion

    #region Private
    private IEnumerator SpawnThunder()
    {
        while (gameObject.activeInHierarchy)
        {
            yield return new WaitForSeconds(Random.Range(0.5f, 10f));

            // X and Z angles between 25 and 155 degrees change the flash direction each time.
            thunderLight.transform.localRotation = Quaternion.Euler(new Vector3(
                Random.Range(25f, 155f), 0, Random.Range(25f, 155f)
                ));
            thunderLight.gameObject.SetActive(true);

            if (!thunderSoundName.Equals(""))
                SoundMng.Instance.PlaySFX(thunderSoundName);

            yield return new WaitForSeconds(0.1f);

            thunderLight.gameObject.SetActive(false);
        }
    }
    #endregion
}
