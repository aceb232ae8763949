/*
 * Drives the floating winrate badge. It pops in and out with scale tweens, counts the shown
 * percentage from the previous rate to the new one, and can be swapped for a won or lost icon.
 * Colour follows the rate: 70 and above is green, 30 to 69 is yellow, below 30 is red, and below
 * 30 the group also shakes. A stage variable with ID 15 at the same position hides the real value:
 * by day the badge shows "???" in the rate's colour, and at night it shows no text.
 */
using UnityEngine;

public class MiddleWinratePrefab : MonoBehaviour
{
    [SerializeField]
    private Transform winrateGroup;
    [SerializeField]
    private GameObject wonIcon;         // Won icon
    [SerializeField]
    private GameObject lostIcon;        // Lost icon
    [SerializeField]
    private TMPro.TextMeshPro winrateText;      // Winrate text
    [SerializeField]
    private GameObject topArrow;
    [SerializeField]
    private GameObject bottomArrow;

    private int winratePosition;
    public int LastRate                  // Last winrate
    {
        get
        {
            return lastRate;
        }
    }
    /// <summary>
    /// Starting point of the next count animation; it starts at 0, so the first count runs up from
    /// 0.
    /// </summary>
    private int lastRate;

    /// <summary>
    /// On awake
    /// </summary>
    public void Awake()
    {
        // The badge starts at zero scale, so it stays invisible until Show is called.
        winrateGroup.gameObject.transform.localScale = Vector3.zero;
    }

    /// <summary>
    /// Display winrate prefab
    /// </summary>
    public void Show(bool hideTopArrow = false)
    {
        // If this is the first show
        bool isFirst = (winrateGroup.gameObject.activeSelf && winrateGroup.transform.localPosition == Vector3.zero);

        // Cancel last tween
        LeanTween.cancel(winrateGroup.gameObject, false);

        // Activate group
        winrateGroup.gameObject.SetActive(true);
        topArrow.SetActive(!hideTopArrow);
        // Resets any position that MoveTo may have changed.
        winrateGroup.transform.localPosition = Vector3.zero;

        // isFirst is true when the group is already active and at its origin, meaning it is shown
        // and has not been moved; it then scales up from its current scale with easeOutQuad.
        // Otherwise it is reset to zero scale and pops in with easeOutBack.
        if (!isFirst)
        {
            winrateGroup.gameObject.transform.localScale = Vector3.zero;

            // Tween
            LeanTween.scale(winrateGroup.gameObject, Vector3.one, 0.33f).setEase(LeanTweenType.easeOutBack);
        }
        else
        {
            LeanTween.scale(winrateGroup.gameObject, Vector3.one, 0.33f).setEase(LeanTweenType.easeOutQuad);
        }
    }

    /// <summary>
    /// Hide winrate prefab
    /// </summary>
    public void Hide()
    {
        // Cancel last tween
        LeanTween.cancel(winrateGroup.gameObject, false);

        // Tween
        LeanTween.scale(winrateGroup.gameObject, Vector3.zero, 0.33f).setEase(LeanTweenType.easeInBack).setOnComplete(() =>
        {
            // Deactivates only when the shrink finishes; Show and Hide cancel tweens without
            // running their callbacks, so an interrupted Hide never deactivates the group.
            winrateGroup.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Set winrate
    /// </summary>
    /// <param name="rate">Rate</param>
    /// <param name="pos">Rate position (0 => Middle, 1 => Bottom, 2 => Top)</param>
    public void SetWinrate(int rate, int pos)
    {
        winratePosition = pos;

        wonIcon.SetActive(false);
        lostIcon.SetActive(false);

        bool isInvisible = false;

        // Check for invisible winrate
        if (RiftMng.Instance.CurrentRift != null)
        {
            // Any variable in any set of the current stage with this position and ID 15 makes the
            // rate invisible; break leaves only the inner loop, which does not change the result.
            foreach (RiftStageVariableSet set in RiftMng.Instance.CurrentRift.Stage.StageVariablesSets)
            {
                foreach (RiftStageVariable v in set.StageVariables)
                {
                    if (v.Position == pos && v.ID == 15)
                    {
                        isInvisible = true;
                        break;
                    }
                }
            }
        }

        if (isInvisible)
        {
            // By day the real rate is hidden but still sets the colour; at night the text is
            // removed.
            if (DaytimeMng.Instance.IsDay())
            {
                winrateText.gameObject.SetActive(true);
                winrateText.text = "???";
                winrateText.color = (rate >= 70) ? Color.green : ((rate >= 30) ? Color.yellow : Color.red);
            }
            else
                winrateText.gameObject.SetActive(false);
        }
        else
        {
            winrateText.gameObject.SetActive(true);
            // Stops an unfinished count so that it cannot overwrite the new one.
            LeanTween.cancel(winrateText.gameObject);
            // Counts from lastRate to rate over 0.2 seconds: from 25 to 75, the text starts red
            // and shaking, turns yellow at 30 and turns green at 70.
            LeanTween.value(winrateText.gameObject, (value) =>
            {
                winrateText.text = ((int)value).ToString() + "<b><font=\"Montserrat-Bold\" material=\"Montserrat-Bold_Underline_Maskable\"><size=2>%</size></font></b>";
                winrateText.color = ((int)value >= 70) ? Color.green : (((int)value >= 30) ? Color.yellow : Color.red);

                winrateGroup.GetComponent<ShakeContinuous>().enabled = ((int)value < 30);
            }, lastRate, rate, 0.2f);
        }

        // Updated in the invisible case too, so a later visible rate counts from this value.
        lastRate = rate;
    }

    /// <summary>
    /// Show result
    /// </summary>
    /// <param name="won">Greens won ?</param>
    public void ShowResult(bool won)
    {
        // The result icons replace the percentage text.
        winrateText.gameObject.SetActive(false);

        wonIcon.SetActive(won);
        lostIcon.SetActive(!won);
    }

    /// <summary>
    /// Move winrate to new position
    /// </summary>
    /// <param name="pos">Position</param>
    public void MoveTo(Vector3 pos)
    {
        // Cancel shake
        winrateGroup.GetComponent<ShakeContinuous>().enabled = false;

        // Move tween
        LeanTween.move(winrateGroup.gameObject, pos, 0.4f);
    }
}
