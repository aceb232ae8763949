/*
 * A slot that reports its own Index through an assignable callback. Setting OnSlot also enables
 * the slot's Button only when the callback is non-null, so slots without a handler can't be
 * clicked. SetGray swaps the image material.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class PillzInBoxPrefab : MonoBehaviour
{
    #region Properties
    [SerializeField] private GameObject pillzImg;
    [SerializeField] private Material grayMat;
    [SerializeField] private GameObject onFury;

    private int index;
    public GameObject PillzImg { get { return pillzImg; } }
    public GameObject OnFury { get { return onFury; } }
    public int Index { get { return index; } set { index = value; } }

    private System.Action<int> onSlot;
    public System.Action<int> OnSlot { set { onSlot = value; GetComponent<Button>().enabled = onSlot != null; } }
    #endregion

    #region Methods
    public void SetGray()
    {
        pillzImg.GetComponent<Image>().material = grayMat;
    }
    #endregion

    #region Buttons
    public void OnClick()
    {
        // Checked again here because the Button can still be wired while OnSlot was never
        // assigned.
        if (onSlot != null)
        {
            onSlot(index);
        }
    }
    #endregion
}
