using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Cycles image through Sprites, showing each one for step seconds, starting from OnEnable and
/// continuing while the object stays active. Sprites must already be set when the object is
/// enabled, because the loop ends at once if it is null.
/// </summary>
public class PlaySpriteSheet : MonoBehaviour
{
    [SerializeField]
    private float step;
    [SerializeField]
    private Image image;

    private Sprite[] sprites = null;
    private Coroutine animateCr;

    #region Getters Setters
    public Sprite[] Sprites { get => sprites; set => sprites = value; }
    #endregion
    #region Monobehavior Functions
    public void OnEnable()
    {
        Coroutines.SecureStart(Animate(), ref animateCr);
    }
    #endregion
    #region Helpers
    private IEnumerator Animate()
    {
        // These checks run again after each full pass, so assigning new Sprites takes effect on
        // the next pass and setting them to null ends the loop.
        while (this != null && gameObject != null && gameObject.activeSelf && sprites != null)
        {
            // For an empty array this waits one frame per pass, so the loop keeps polling across
            // frames instead of repeating within a single frame.
            if (sprites.Length == 0)
                yield return null;
            foreach (Sprite s in sprites)
            {
                if(image != null)
                {
                    image.sprite = s;
                }
                yield return new WaitForSeconds(step);
            }
        }
    }
    #endregion
}
