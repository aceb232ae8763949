/*
 * Popup that lists players who can be invited to the current team, thirty per page, and also
 * offers to add an AI. Show clears the list, disables paging and fetches the invitable players
 * asynchronously. The callback stores them and calls Refresh, which rebuilds the entries for the
 * visible page. Choosing an entry invites that player through TeamBattleMng and closes the popup.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TeamBattleInviteView : MonoBehaviour
{
    public static TeamBattleInviteView Instance;

    [SerializeField] MotionPopup motionPopup;

    [Header("Pagination")]
    [SerializeField] TextMeshProUGUI pageText;
    [SerializeField] Button previousPageBtn;
    [SerializeField] Button nextPageBtn;

    // Players
    [Header("Players")]
    [SerializeField] Transform playersLayout;
    [SerializeField] GameObject playerInListPrefab;

    const int PLAYERS_PER_PAGE = 30;
    int page = 0;
    System.Collections.Generic.List<Player> players;

    public TeamBattleInviteView()
    {
        Instance = this;
    }

    public void Show()
    {
        motionPopup.Show();
        page = 0;
        previousPageBtn.interactable = false;
        nextPageBtn.interactable = false;
        foreach (Transform t in playersLayout)
            Destroy(t.gameObject);
        TeamBattleHandler.GetInvitablePlayers(gameObject, (System.Collections.Generic.List<Player> p) =>
        {
            players = p;
            Refresh();
        });
    }

    public void Refresh()
    {
        foreach (Transform t in playersLayout)
            Destroy(t.gameObject);

        // The page covers the range from start up to, but not including, end. With 70 players,
        // page 2 (counted from zero) gives 60 to 70, and page 1 gives 30 to 60.
        int start = PLAYERS_PER_PAGE * page;
        int end = players.Count >= (PLAYERS_PER_PAGE * (page + 1)) ? (PLAYERS_PER_PAGE * (page + 1)) : players.Count;
        for (int i = start; i < end; i++)
        {
            GameObject p = Instantiate(playerInListPrefab, playersLayout, false);
            p.GetComponent<FollowerPrefab>().SetPlayer(players[i], false, () => {
                TeamBattleMng.Instance.InvitePlayerToTeam(p.GetComponent<FollowerPrefab>().Player);
                Hide();
            });
        }

        previousPageBtn.interactable = (page) > 0;
        // Next is enabled only while players remain past this page. With 60 players, page 1 ends
        // at 60, so Next turns off.
        nextPageBtn.interactable = (players.Count > PLAYERS_PER_PAGE * (page+1));
        pageText.text = (page+1).ToString();
    }

    public void OnNextPage()
    {
        page++;
        Refresh();
    }
    public void OnPreviousPage()
    {
        page--;
        Refresh();
    }

    public void Hide()
    {
        motionPopup.Hide();
    }

    public void OnInviteAI()
    {
        TeamBattleMng.Instance.InviteAIToTeam();
        Hide();
    }
}
