/*
 * Shows the panel and slides weatherNpc in from 2000 units to the right over 0.25 seconds. Hide
 * slides it back out and deactivates the panel after the same 0.25 seconds.
 */
using UnityEngine;

public class WeatherInformationUI : MonoBehaviour
{
    [SerializeField]
    private GameObject weatherNpc;

    private Vector3 npcBasePos = Vector3.zero;

    public void Show()
    {
        gameObject.SetActive(true);

        // Zero serves as "not yet captured": the first Show stores the rest position, and later
        // calls slide back to that stored x.
        if(npcBasePos == Vector3.zero)
        {
            npcBasePos = weatherNpc.transform.localPosition;
        }
        weatherNpc.transform.localPosition += new Vector3(2000f, 0, 0);
        LeanTween.moveLocalX(weatherNpc, npcBasePos.x, .25f);
    }

    public void Hide()
    {
        LeanTween.cancel(weatherNpc);
        LeanTween.moveLocalX(weatherNpc, npcBasePos.x + 2000f, .25f);
        // The delay matches the 0.25 second slide, so the panel is deactivated just as the NPC
        // leaves.
        LeanTween.delayedCall(weatherNpc, .25f, () =>
        {
            gameObject.SetActive(false);
        });
    }
}
