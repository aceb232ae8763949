/*
 * One button of a pager. SetButton configures it as a previous arrow, a next arrow or a numbered
 * page, and stores the callbacks. OnClick then calls whichever of the two callbacks is set.
 */
using System;
using TMPro;
using UnityEngine;

public class PageButton : MonoBehaviour
{
    [SerializeField]
    private GameObject previousArrow;
    [SerializeField]
    private GameObject nextArrow;
    [SerializeField]
    private TextMeshProUGUI pageText;
    [SerializeField]
    private Color normalColor;
    [SerializeField]
    private Color currentColor;

    private Action onClick;
    private Action<int> onClickWithPage;
    private int assignedPage;

    public void SetButton(Action onClickCb, Action<int> onClickWithPageCb, bool isPrevious = false, bool isNext = false, int page = 0, bool isCurrent = false)
    {
        onClick = onClickCb;
        onClickWithPage = onClickWithPageCb;

        previousArrow.SetActive(isPrevious);
        nextArrow.SetActive(isNext);
        // A page of 0 or less hides the number, which is what arrow-only buttons get by default.
        pageText.gameObject.SetActive(page > 0);
        pageText.text = page > 0 ? page.ToString() : "";
        pageText.color = isCurrent ? currentColor : normalColor;

        assignedPage = page;
    }

    public void OnClick()
    {
        onClick?.Invoke();
        // Pages are shown 1-based and passed on 0-based: page 3 calls onClickWithPage(2), and an
        // arrow left at page 0 passes -1.
        onClickWithPage?.Invoke(assignedPage - 1);
    }
}
