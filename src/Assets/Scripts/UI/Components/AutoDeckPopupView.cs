/*
 * Runs a three-step popup that builds a deck automatically: the player picks a battle room, then
 * picks clans from a list the server supplies, then views and saves a deck the server generates.
 * Show loads battle rules and opens the popup at the first step. Choosing a room leads to
 * OnSecondStep, which requests that room's clans, and OnGenerate requests the deck and calls
 * OnThirdStep to display it. Every step switches the same serialized widgets on or off, and state
 * carries forward in selectedRoom, selectedClans and cardsGenerated. OnSaveDeck writes the
 * generated cards into the deckbuilder's current deck, which is why each step first puts the
 * deckbuilder into edit mode.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class AutoDeckPopupView : MonoBehaviour
{

    public static AutoDeckPopupView Instance;

    [Header("Motion Popup")]
    [SerializeField] MotionPopup motionPopup;

	[Header("Step 1 : Select room")]
    [SerializeField] ModalUI roomsModal;

	[Header("Step 2 : Select clans")]
    [SerializeField] TextMeshProUGUI selectClanInstructionText;
    [SerializeField] GameObject clansSelectedRecapText;
    [SerializeField] GameObject clansSelectionScrollView;
    [SerializeField] Transform clansSelectionLayout;
    [SerializeField] GameObject clansSelectionPrefab;
    [SerializeReference] GameObject generateBtn;

    [Header("Step 3 : Show generated deck")]
    [SerializeField] TextMeshProUGUI generatedDeckInstructionText;
    [SerializeField] GameObject generatedDeckScrollView;
    [SerializeField] Transform generatedDeckLayout;
    [SerializeField] GameObject autodeckCardPrefab;
    [SerializeField] GameObject saveBtn;
    [SerializeField] GameObject resetBtn;
    [SerializeField] GameObject selectClansBtn;

    //STEP 1
    private List<Room> rooms;

    //STEP 2
    private List<ClanSelectorWithInfosPrefab> clanSelectors;
    /// <summary>
    /// Clans the player has toggled on; reset only in OnFirstStep, so rebuilding step 2 keeps
    /// earlier picks.
    /// </summary>
    private List<Clan> selectedClans;
    /// <summary>
    /// Upper bound on selected clans for enabling Generate, read from the autodeck.clans response.
    /// </summary>
    private int maxClansSelected; 
    /// <summary>
    /// Minimum total of compatible characters the selection must reach before Generate is enabled,
    /// also read from that response.
    /// </summary>
    private int nbMinCharacters;

    //STEP 3
    private List<CardInDeck> cardsGenerated;
    //Step for generate
    private Room selectedRoom;

    public AutoDeckPopupView()
    {
        Instance = this;
    }

    public void Show(Room room = null)
    {
        // Every step reaches the deckbuilder through HomeScene.Instance.CollectionView, so the
        // popup refuses to open without it.
        if (HomeScene.Instance == null)
        {
            Debug.LogError("Using Autodeck outside HomeScene is not supported, need CollectionView");
            return;
        }

        // The popup is shown only after battle rules are loaded, because OnFirstStep builds its
        // room list from them.
        BattleRulesMng.Instance.LoadRooms(()=>
        {
            motionPopup.Show();
            OnFirstStep(room);
        });
    }
    public void Hide()
    {
        motionPopup.Hide();
    }

    //FIRST STEP - SELECT ROOM
    public void OnFirstStep(Room room = null)
    {
        //Switch to deckbuilder first
        if (!HomeScene.Instance.CollectionView.DeckbuilderUI.IsEditingDeck())
        {
            HomeScene.Instance.CollectionView.DeckbuilderUI.EditCurrentDeck();
        }

		selectClanInstructionText.gameObject.SetActive(false);
		clansSelectedRecapText.gameObject.SetActive(false);
        clansSelectionScrollView.SetActive(false);
        generateBtn.SetActive(false);
		generatedDeckInstructionText.gameObject.SetActive(false);
		generatedDeckScrollView.SetActive(false);
		saveBtn.SetActive(false);
        resetBtn.SetActive(false);
        selectClansBtn.SetActive(false);

		selectedClans = new List<Clan>();

		rooms = new List<Room>();

		foreach (BattleRule br in BattleRulesMng.Instance.BattleRules)
        {
            // Rift, tutorial, events and coliseum modes are left out, as are rules with no rooms;
            // only the first room of each remaining rule is offered.
            if (br.ID != ModesConfig.RIFT && br.ID != ModesConfig.TUTORIAL && br.ID != ModesConfig.EVENTS && br.ID != ModesConfig.COLISEUM && br.Rooms != null && br.Rooms.Count > 0)
            {
                rooms.Add(br.Rooms[0]);
            }
        }

		// Dropdown index of the room passed in. Index 0 is the "Select a room" placeholder, so
		// rooms start at 1; if the passed room's battle rule matches the second kept room, the
		// index becomes 2.
		int indexMatchingValue = -1;

        int i = 1;
        List<string> roomsNames = new List<string>();
        roomsNames.Add(T._("Select a room"));
        foreach (Room r in rooms)
        {
            roomsNames.Add(r.Name);
            if (room != null && room.IDBattleRule == r.IDBattleRule)
            {
                indexMatchingValue = i;
            }
            i++;
        }
        roomsModal.ClearOptions();
        roomsModal.AddOptions(roomsNames);
        // With no match, the placeholder at index 0 ends up selected and the flow stays at step 1.
        if (indexMatchingValue <= -1)
        {
            roomsModal.CurrentIndex = indexMatchingValue;
            indexMatchingValue = 0;
        }
        roomsModal.CurrentIndex = indexMatchingValue;

        // A preselected room skips straight to clan selection.
        if(roomsModal.CurrentIndex > 0)
            OnRoomSelected(roomsModal.CurrentIndex);
    }
    public void OnRoomSelected(int i)
    {
        // Dropdown index i maps to rooms[i - 1] because of the placeholder; picking the
        // placeholder rebuilds step 1.
        if (i > 0)
        {
            this.selectedRoom = this.rooms[i - 1];
            OnSecondStep();
        }
        else
        {
            OnFirstStep();
        }
    }

    //SECOND STEP - SELECT CLANS
	public void OnSecondStep()
    {
		//Switch to deckbuilder first
		if (!HomeScene.Instance.CollectionView.DeckbuilderUI.IsEditingDeck())
		{
			HomeScene.Instance.CollectionView.DeckbuilderUI.EditCurrentDeck();
		}

		selectClanInstructionText.gameObject.SetActive(true);
		clansSelectedRecapText.gameObject.SetActive(false);
		clansSelectionScrollView.SetActive(true);
		generateBtn.SetActive(true);
		generatedDeckInstructionText.gameObject.SetActive(false);
		generatedDeckScrollView.SetActive(false);
		saveBtn.SetActive(false);
		resetBtn.SetActive(false);
		selectClansBtn.SetActive(false);

		// Old selector objects are destroyed before the server reply creates new ones, so clans
		// from an earlier room don't remain in the list.
		ClearClanSelectors();

        string methodName = "autodeck.clans";
        Dictionary<string, object> p = new Dictionary<string, object>();
        p.Add("roomID", selectedRoom.ID);



        API.DoSingleApiCall(new APICall(methodName, p, (Data data, ErrorsData errors) =>
        {
            // On error the callback returns with no selectors built.
            if (errors != null && errors.HasErrors()) return;

            List<Data> clanSelectorData = new List<Data>();
            maxClansSelected = data.Get<int>("maxClansSelected");
            nbMinCharacters = data.Get<int>("nbMinCharacters");

			foreach (var item in data.Get("Clans") as List<object>)
			{
				clanSelectorData.Add(new Data(item));
			}

			foreach (Data d in clanSelectorData)
			{
				GameObject g = Instantiate(clansSelectionPrefab, clansSelectionLayout, false);
				// Each selector reports clicks to OnSelectClan and carries the server's count of
				// compatible characters for its clan.
				g.GetComponent<ClanSelectorWithInfosPrefab>().SetClan(ClansMng.Instance.GetClan(d.Get<int>("id")), OnSelectClan, false, d.Get<int>("nbCompatibleChars"));
				clanSelectors.Add(g.GetComponent<ClanSelectorWithInfosPrefab>());
			}

			// Marks selectors whose clans are already in selectedClans and sets whether Generate
			// can be pressed.
			RefreshSelectedClans();

		}, null, false));

	}

    //THIRD STEP - SHOW GENERATED DECK
	public void OnThirdStep()
	{
		//Switch to deckbuilder first
		if (!HomeScene.Instance.CollectionView.DeckbuilderUI.IsEditingDeck())
		{
			HomeScene.Instance.CollectionView.DeckbuilderUI.EditCurrentDeck();
		}

		selectClanInstructionText.gameObject.SetActive(true);
		clansSelectedRecapText.gameObject.SetActive(true);
		clansSelectionScrollView.SetActive(false);
		generateBtn.SetActive(false);
		generatedDeckInstructionText.gameObject.SetActive(true);
		generatedDeckScrollView.SetActive(true);
		saveBtn.SetActive(true);
		resetBtn.SetActive(true);
		selectClansBtn.SetActive(true);

		// Joins the selected clan names with commas for the recap; two clans named A and B give
		// "A, B".
		string clansText = "";
		foreach (Clan c in selectedClans)
		{
			if (clansText.Equals(""))
			{
				clansText += c.Name;
			}
			else
			{
				clansText += ", " + c.Name;
			}
		}
		clansSelectedRecapText.GetComponent<TextMeshProUGUI>().text = clansText;
	}

    //USER INTERFACE
    public void OnBack()
    {
        Hide();
    }

    public void OnSelectClan(Clan c)
    {
        if (selectedClans.Contains(c))
        {
            selectedClans.Remove(c);
        }
        else
        {
            // A fixed cap of eight selections applies regardless of maxClansSelected; clicks
            // beyond it are ignored.
            if (selectedClans.Count >= 8)
            {
                //Too much clans
                return;
            }
            else
            {
                this.selectedClans.Add(c);
            }
        }
        RefreshSelectedClans();
    }

    /// <summary>
    /// Counts selected clans and their characters, then enables Generate only when between 1 and
    /// maxClansSelected clans are picked and the character total reaches nbMinCharacters.
    /// </summary>
    private void RefreshSelectedClans()
    {
        int nbClansSelected = 0;
        int nbCharClanSelected = 0;
        foreach(ClanSelectorWithInfosPrefab clanSelector in clanSelectors)
        {
            if (IsClanSelected(clanSelector.Clan))
            {
                clanSelector.SetSelected(true);
                nbClansSelected++;
                // The leader and oculus clans add one character each instead of their compatible
                // count. With a maximum of 2 and a minimum of 10, a clan with 6 plus a clan with 4
                // gives 10 and enables Generate, while a clan with 6 plus leader gives 7 and does
                // not.
                if (clanSelector.Clan.GetCodename().Equals("leader") || clanSelector.Clan.GetCodename().Equals("oculus"))
                    nbCharClanSelected+=1;
                else
                	nbCharClanSelected += clanSelector.CompatibleCharacters;
            }
            else
            {
                clanSelector.SetSelected(false);
            }
            
        }
        generateBtn.GetComponent<Button>().interactable = nbClansSelected>0 && nbClansSelected<= maxClansSelected && nbCharClanSelected >= nbMinCharacters;
    }

    private bool IsClanSelected(Clan cS)
    {

        foreach(Clan c in selectedClans)
        {
            // Clans are matched by ID rather than by reference.
            if (cS.ID == c.ID)
            {
                return true;
            }
        }
        return false;
    }

    private void ClearClanSelectors()
	{
		clanSelectors = new List<ClanSelectorWithInfosPrefab>();
		foreach (Transform t in clansSelectionLayout) Destroy(t.gameObject);
	}

    public void OnGenerate()
    {
        List<int> selectedClansIDs = new List<int>();
        foreach(Clan c in selectedClans){
            selectedClansIDs.Add(c.ID);
        }

        string methodName = "autodeck.generate";
        Dictionary<string, object> p = new Dictionary<string, object>();
        p.Add("roomID", selectedRoom.ID);
        // Clan IDs go as an array alongside the room ID; the reply carries the deck under
        // "Characters".
        p.Add("selectedClansIDs", selectedClansIDs.ToArray());



        API.DoSingleApiCall(new APICall(methodName, p, (Data data, ErrorsData errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                // Only the first error's message is shown, and the popup stays on its current
                // step.
                GenericPopupView.Instance.Show(T._("Error"), errors.GetErrors()[0].Message);
                return;
            }


            cardsGenerated = new List<CardInDeck>();
            foreach (var item in data.Get("Characters") as List<object>)
            {
				cardsGenerated.Add(new CardInDeck(new Data(item)));
            }

            // Widgets switch to step 3 before the list is filled, and earlier cards are removed
            // first, so regenerating replaces the shown deck.
            OnThirdStep();
            ClearCards();
            foreach (CardInDeck cD in cardsGenerated)
            {
                GameObject g = Instantiate(autodeckCardPrefab, generatedDeckLayout, false);
                // Cards in the generated list are enlarged by 15%.
                g.transform.localScale = Vector3.one * 1.15f;
                g.GetComponent<CardUIPrefab>().SetCard(cD, cD.Level, cD.State, false);
            }

        }, null, false));

    }

	private void ClearCards()
	{
        foreach (Transform t in generatedDeckLayout) Destroy(t.gameObject);
    }

    public void OnSaveDeck()
    {
        // Overwrites the deckbuilder's selected deck with the generated cards; cardsGenerated is
        // set only by a successful OnGenerate.
        HomeScene.Instance.CollectionView.DeckbuilderUI.ReplaceCardsToSelectedDeck(cardsGenerated);
        OnBack();
    }
}
