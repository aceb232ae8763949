/*
 * Runs the guided tutorial of a tutorial rift as a fixed script of numbered lines. ShowTutorial
 * builds the script, starts at the checkpoint line matching the current stage and step (or at
 * order 0), and ShowLine displays it either as a speech bubble with an NPC portrait or as an arrow
 * pointing at a control. Game code reports player actions through OnAction and OnTalkButton; a
 * matching action advances the order by one, and CanDoAction lets callers refuse other actions
 * meanwhile. Everything is cleared once IsTutorialRift turns false, that is from stage number 4 on
 * or once the order passes 24.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RiftTutorialUI : MonoBehaviour {

	//-----------------------------------------
	// Reference
	//-----------------------------------------
	
	[SerializeField] private Image bubbleImg;
	[SerializeField] private TextMeshProUGUI bubbleText;
	[SerializeField] private Image kateNpcImg;
	[SerializeField] private Image qubikNpcImg;
	[SerializeField] private Image morphunNpcImg;

	/// <summary>
	/// Visible only while a TALK line is shown; OnTalkButton is what advances past such a line.
	/// </summary>
	[SerializeField] private GameObject talkButton;
	/// <summary>
	/// Each arrow highlights one control; ShowLine turns on at most one of them per line, and the
	/// Show*Arrow methods move the highlight between the switch arrows and the draw or perk arrow.
	/// </summary>
	[SerializeField] private GameObject arrowActionBtn;
	[SerializeField] private GameObject arrowSwitch1;
	[SerializeField] private GameObject arrowSwitch2;
	[SerializeField] private GameObject arrowDraw;
	[SerializeField] private GameObject arrowPerk;

	//-----------------------------------------
	// Vars
	//-----------------------------------------

	private RiftTutorialLine currentLine;
	/// <summary>
	/// Order of the current line; IsTutorialRift also compares it against 24, so incrementing it
	/// past the last line ends the tutorial.
	/// </summary>
	private int order;
	
	//-----------------------------------------
	// Public methods
	//-----------------------------------------

	public void ShowTutorial() {
		// Outside a tutorial, or once it is done, the overlay is only hidden and the script is not
		// built.
		if (!IsTutorialRift()) {
			ClearTutorial();
			return;
		}
		
		// The script is rebuilt on each call, and every lookup below searches this list, so it
		// must exist before any of them runs. Orders run from 0 to 24 without gaps, which
		// GetLineInOrder and IsTutorialDone rely on.
		riftTutorialLines = new List<RiftTutorialLine>();
		riftTutorialLines.Add(new RiftTutorialLine(0, RiftConfig.TUTORIAL_NPC.KATE,	RiftConfig.TUTORIAL_ACTION.TALK,	0,	RiftConfig.STEP.PLAY,	T._TAG("Welcome to The Rift, fighter! This is a 7-card PvE combat mode. Your goal? To beat the AI and progress as far as you can in this immense Clint City alleyway, station after station.")));
		riftTutorialLines.Add(new RiftTutorialLine(1, RiftConfig.TUTORIAL_NPC.KATE,	RiftConfig.TUTORIAL_ACTION.TALK,	0,	RiftConfig.STEP.NO_RUN,	T._TAG("Each card has a certain amount of Power. The difference in Power between your card and the opposing card allows you to establish a probability of victory in the fight.")));
		riftTutorialLines.Add(new RiftTutorialLine(2, RiftConfig.TUTORIAL_NPC.KATE,	RiftConfig.TUTORIAL_ACTION.TALK,	0,	RiftConfig.STEP.NO_RUN,	T._TAG("But beware, even with a 90% chance of winning, your card may lose because the outcome of the fight is random.")));
		riftTutorialLines.Add(new RiftTutorialLine(3, RiftConfig.TUTORIAL_NPC.KATE,	RiftConfig.TUTORIAL_ACTION.TALK,	0,	RiftConfig.STEP.NO_RUN,	T._TAG("For example, if you play a card with a Power of 40 against a card with a Power of 20, you'll have a 70% chance of winning (50% + the difference in Power between the two cards)")));
		riftTutorialLines.Add(new RiftTutorialLine(4, RiftConfig.TUTORIAL_NPC.KATE,	RiftConfig.TUTORIAL_ACTION.TALK,	0,	RiftConfig.STEP.NO_RUN,	T._TAG("Each card has a maximum number of stars going from 2 to 5. These stars allow you to upgrade your card. Upgrading a card earns it 20 Power points per star!")));
		riftTutorialLines.Add(new RiftTutorialLine(5, RiftConfig.TUTORIAL_NPC.KATE,	RiftConfig.TUTORIAL_ACTION.TALK,	0,	RiftConfig.STEP.NO_RUN,	T._TAG("To win a battle, at least 4 of your 7 cards must win.")));
		riftTutorialLines.Add(new RiftTutorialLine(6, RiftConfig.TUTORIAL_NPC.KATE,	RiftConfig.TUTORIAL_ACTION.TALK,	0,	RiftConfig.STEP.NO_RUN,	T._TAG("The more winning cards you have, the more Damage you'll inflict on your opponent. And vice versa: the more winning cards your opponent has, the more Damage will be inflicted on you.")));
		riftTutorialLines.Add(new RiftTutorialLine(7, RiftConfig.TUTORIAL_NPC.KATE,	RiftConfig.TUTORIAL_ACTION.TALK,	0,	RiftConfig.STEP.NO_RUN,	T._TAG("The red bars represent your Life and your opponent's Life. If your opponent slips to 0, you win the fight. But be careful, if you slip to 0, your game will end. You can choose your rewards and restart a game if you wish.")));
		riftTutorialLines.Add(new RiftTutorialLine(8, RiftConfig.TUTORIAL_NPC.QUBIK,	RiftConfig.TUTORIAL_ACTION.TALK,	0,	RiftConfig.STEP.NO_RUN,	T._TAG("Now over to you! Move the cards to your advantage then click on \"Fight\" to start the fight.")));
		// Lines with an empty string are action lines: ShowLine shows an arrow instead of a
		// bubble, and the script waits for OnAction with that action.
		riftTutorialLines.Add(new RiftTutorialLine(9, RiftConfig.TUTORIAL_NPC.KATE,	RiftConfig.TUTORIAL_ACTION.SWITCH,	0,	RiftConfig.STEP.NO_RUN,	""));
		riftTutorialLines.Add(new RiftTutorialLine(10, RiftConfig.TUTORIAL_NPC.KATE,	RiftConfig.TUTORIAL_ACTION.FIGHT,	0,	RiftConfig.STEP.NO_RUN,	""));
		riftTutorialLines.Add(new RiftTutorialLine(11, RiftConfig.TUTORIAL_NPC.QUBIK,	RiftConfig.TUTORIAL_ACTION.TALK,	0,	RiftConfig.STEP.NO_RUN,	T._TAG("Congratulations, you won! Now, you can add a new card to your team. Every fight is followed by a draw phase that allows you to choose between 3 cards.")));
		riftTutorialLines.Add(new RiftTutorialLine(12, RiftConfig.TUTORIAL_NPC.KATE,	RiftConfig.TUTORIAL_ACTION.TALK,	0,	RiftConfig.STEP.NO_RUN,	T._TAG("Each card belongs to one of the 7 Clint City Factions. When you have 3 or 6 cards from the same Faction, you'll unlock a bonus for your team.")));
		riftTutorialLines.Add(new RiftTutorialLine(13, RiftConfig.TUTORIAL_NPC.QUBIK,	RiftConfig.TUTORIAL_ACTION.TALK,	0,	RiftConfig.STEP.NO_RUN,	T._TAG("Go, pick a character!")));
		riftTutorialLines.Add(new RiftTutorialLine(14, RiftConfig.TUTORIAL_NPC.KATE,	RiftConfig.TUTORIAL_ACTION.DRAW,	0,	RiftConfig.STEP.PICK,	""));
		riftTutorialLines.Add(new RiftTutorialLine(15, RiftConfig.TUTORIAL_NPC.KATE,	RiftConfig.TUTORIAL_ACTION.TALK,	0,	RiftConfig.STEP.NO_RUN,	T._TAG("Perfect! Sometimes, you won't be interested in any of the cards. In which case, you're free to skip the draw phase without taking a new card.")));
		riftTutorialLines.Add(new RiftTutorialLine(16, RiftConfig.TUTORIAL_NPC.KATE,	RiftConfig.TUTORIAL_ACTION.TALK,	0,	RiftConfig.STEP.NO_RUN,	T._TAG("After every fight, you must also select a Perk. These can affect your cards or your opponent. But beware, the AI has them too! You have to anticipate what it might upgrade.")));
		riftTutorialLines.Add(new RiftTutorialLine(17, RiftConfig.TUTORIAL_NPC.KATE,	RiftConfig.TUTORIAL_ACTION.TALK,	0,	RiftConfig.STEP.NO_RUN,	T._TAG("You can also win Shield points with certain Factions or Perks. They protect you from direct damage from your opponent but do not protect you from the weather, Faction bonuses or your opponent's Perks.")));
		riftTutorialLines.Add(new RiftTutorialLine(18, RiftConfig.TUTORIAL_NPC.KATE,	RiftConfig.TUTORIAL_ACTION.TALK,	0,	RiftConfig.STEP.NO_RUN,	T._TAG("Every type of Perk comes in different rarities. The rarer the Perk, the more benefits it has!")));
		riftTutorialLines.Add(new RiftTutorialLine(19, RiftConfig.TUTORIAL_NPC.QUBIK,	RiftConfig.TUTORIAL_ACTION.TALK,	0,	RiftConfig.STEP.NO_RUN,	T._TAG("At the start, it's better to boost the Power of your cards to get ahead of the AI. Try using a Power or Star Perk to see what it does!")));
		riftTutorialLines.Add(new RiftTutorialLine(20, RiftConfig.TUTORIAL_NPC.KATE,	RiftConfig.TUTORIAL_ACTION.PERK,	0,	RiftConfig.STEP.PERKS,	""));
		riftTutorialLines.Add(new RiftTutorialLine(21, RiftConfig.TUTORIAL_NPC.QUBIK,	RiftConfig.TUTORIAL_ACTION.TALK,	0,	RiftConfig.STEP.NO_RUN,	T._TAG("Perfect! Now, continue until your opponent is KO.")));
		// While this WIN line is current, CanDoAction allows every action and CanSkip returns
		// true; it advances only on a WIN action.
		riftTutorialLines.Add(new RiftTutorialLine(22, RiftConfig.TUTORIAL_NPC.KATE,	RiftConfig.TUTORIAL_ACTION.WIN,		0,	RiftConfig.STEP.GAMEOVER,	""));
		riftTutorialLines.Add(new RiftTutorialLine(23, RiftConfig.TUTORIAL_NPC.QUBIK,	RiftConfig.TUTORIAL_ACTION.TALK,	0,	RiftConfig.STEP.NO_RUN,	T._TAG("Awesome! Now you've defeated them, we can move on. Your route is randomly generated, so every game is different.")));
		riftTutorialLines.Add(new RiftTutorialLine(24, RiftConfig.TUTORIAL_NPC.QUBIK,	RiftConfig.TUTORIAL_ACTION.TALK,	0,	RiftConfig.STEP.NO_RUN,	T._TAG("Later, you'll be able to use the subway to explore, but you need a Skeelz to use it. Follow me, we'll check how you can unlock Skeelz")));

		// Resumes at a checkpoint when one matches the stage index (stage number minus one) and
		// the rift's current step, so re-entering mid-run shows the line for that point instead of
		// order 0.
		if(HasCheckpointForStage(RiftMng.Instance.CurrentRift.Stage.StageNumber - 1, RiftMng.Instance.CurrentRift.Step)) {
			currentLine = GetCheckpointForStage(RiftMng.Instance.CurrentRift.Stage.StageNumber - 1, RiftMng.Instance.CurrentRift.Step);
			order = currentLine.Order;
		} else {
			order = 0;
			currentLine = GetLineInOrder(order);
		}
		ShowLine();
	}

	/// <summary>
	/// Clears everything first so only the current line's widgets stay visible. A TALK line gets
	/// the talk button, its NPC portrait and the bubble text translated through T._; any other
	/// action gets its arrow, with LEADER reusing the draw arrow. Actions without a case, such as
	/// WIN, show nothing.
	/// </summary>
	void ShowLine() {
		ClearTutorial();
		if (currentLine.Action == RiftConfig.TUTORIAL_ACTION.TALK) {
			talkButton.SetActive(true);
			switch (currentLine.NPC) {
			case RiftConfig.TUTORIAL_NPC.KATE:
				kateNpcImg.gameObject.SetActive(true);
				break;
			case RiftConfig.TUTORIAL_NPC.QUBIK:
				qubikNpcImg.gameObject.SetActive(true);
				break;
			case RiftConfig.TUTORIAL_NPC.MORPHUN:
				morphunNpcImg.gameObject.SetActive(true);
				break;
			}
			bubbleImg.gameObject.SetActive(true);
			bubbleText.text = T._(currentLine.TalkString);
		} else {
			switch(currentLine.Action) {
			case RiftConfig.TUTORIAL_ACTION.FIGHT:		arrowActionBtn.SetActive(true);	break;
			case RiftConfig.TUTORIAL_ACTION.SWITCH:		arrowSwitch1.SetActive(true);	break;
			case RiftConfig.TUTORIAL_ACTION.DRAW:		arrowDraw.SetActive(true);		break;
			case RiftConfig.TUTORIAL_ACTION.LEADER:		arrowDraw.SetActive(true);		break;
			case RiftConfig.TUTORIAL_ACTION.PERK:		arrowPerk.SetActive(true);		break;
			}
		}
	}

	/// <summary>
	/// Hides every tutorial widget and empties the bubble; used both between lines and to close the
	/// overlay when the tutorial does not apply.
	/// </summary>
	void ClearTutorial() {
		arrowActionBtn.SetActive(false);
		arrowSwitch1.SetActive(false);
		arrowSwitch2.SetActive(false);
		arrowDraw.SetActive(false);
		arrowPerk.SetActive(false);
		talkButton.SetActive(false);
		kateNpcImg.gameObject.SetActive(false);
		qubikNpcImg.gameObject.SetActive(false);
		morphunNpcImg.gameObject.SetActive(false);
		bubbleImg.gameObject.SetActive(false);
		bubbleText.text = "";
	}

	/// <summary>
	/// Moves the highlight from the first switch arrow to the draw arrow, only during a DRAW or
	/// LEADER line; calls at any other time are ignored.
	/// </summary>
	public void ShowDrawArrow() {
		if (currentLine == null) {
			return;
		}
		if (currentLine.Action != RiftConfig.TUTORIAL_ACTION.DRAW && currentLine.Action != RiftConfig.TUTORIAL_ACTION.LEADER) {
			return;
		}
		arrowSwitch1.SetActive(false);
		arrowDraw.SetActive(true);
	}

	/// <summary>
	/// Swaps the second switch arrow for the perk arrow, only while a PERK line is current.
	/// </summary>
	public void ShowPerkArrow() {
		if (currentLine == null) {
			return;
		}
		if (currentLine.Action != RiftConfig.TUTORIAL_ACTION.PERK) {
			return;
		}
		arrowSwitch2.SetActive(false);
		arrowPerk.SetActive(true);
	}

	/// <summary>
	/// Points at the first switch control during SWITCH, DRAW or LEADER lines, hiding the draw
	/// arrow and the second switch arrow so only one highlight shows.
	/// </summary>
	public void ShowSwitchArrow1() {
		if (currentLine == null) {
			return;
		}
		if (currentLine.Action != RiftConfig.TUTORIAL_ACTION.SWITCH && currentLine.Action != RiftConfig.TUTORIAL_ACTION.DRAW && currentLine.Action != RiftConfig.TUTORIAL_ACTION.LEADER) {
			return;
		}
		arrowDraw.SetActive(false);
		arrowSwitch1.SetActive(true);
		arrowSwitch2.SetActive(false);
	}

	/// <summary>
	/// Points at the second switch control during SWITCH or PERK lines, hiding the perk arrow and
	/// the first switch arrow.
	/// </summary>
	public void ShowSwitchArrow2() {
		if (currentLine == null) {
			return;
		}
		if (currentLine.Action != RiftConfig.TUTORIAL_ACTION.SWITCH && currentLine.Action != RiftConfig.TUTORIAL_ACTION.PERK) {
			return;
		}
		arrowPerk.SetActive(false);
		arrowSwitch1.SetActive(false);
		arrowSwitch2.SetActive(true);
	}

	/// <summary>
	/// Talk clicks go through the same path as actions, so a click while a non-TALK line is current
	/// does nothing.
	/// </summary>
	public void OnTalkButton() {
		OnAction(RiftConfig.TUTORIAL_ACTION.TALK);
	}

	public void OnAction(RiftConfig.TUTORIAL_ACTION action) {
		if (!IsTutorialRift()) {
			ClearTutorial();
			return;
		}
		if (currentLine.Action == action) {
			GoToNextLine();
		}
	}

	void GoToNextLine() {
		order++;
		if (!IsTutorialRift()) {
			ClearTutorial();
			return;
		}
		currentLine = GetLineInOrder(order);
		ShowLine();
	}

	/// <summary>
	/// Outside the tutorial every action is allowed. Inside it only the current line's action is
	/// allowed, except on the WIN line, where any action passes.
	/// </summary>
	public bool CanDoAction(RiftConfig.TUTORIAL_ACTION action) {
		if (!IsTutorialRift()) {
			return true;
		}
		return currentLine.Action == action || currentLine.Action == RiftConfig.TUTORIAL_ACTION.WIN;
	}

	/// <summary>
	/// True only when a current rift exists, is flagged as a tutorial, and its progress is not
	/// done; the stage passed on is StageNumber minus one, as in the checkpoint lookup.
	/// </summary>
	public bool IsTutorialRift() {
		return RiftMng.Instance != null && RiftMng.Instance.CurrentRift != null && RiftMng.Instance.CurrentRift.IsTutorial && !IsTutorialDone(RiftMng.Instance.CurrentRift.Stage.StageNumber - 1, order);
	}

	/// <summary>
	/// Skipping is offered only on the WIN line; currentLine must already be set.
	/// </summary>
	public bool CanSkip() {
		return currentLine.Action == RiftConfig.TUTORIAL_ACTION.WIN;
	}

	/// <summary>
	/// Script built by ShowTutorial; null before that.
	/// </summary>
	private List<RiftTutorialLine> riftTutorialLines;

	/// <summary>
	/// Linear search by order. An order with no line falls back to the last line, so an
	/// out-of-range order shows the final talk line.
	/// </summary>
	public RiftTutorialLine GetLineInOrder(int o) {
		foreach (RiftTutorialLine line in riftTutorialLines) {
			if (line.Order == o) {
				return line;
			}
		}
		return riftTutorialLines[riftTutorialLines.Count - 1];
	}

	/// <summary>
	/// True when some line is marked as the checkpoint for stage index s at the given step.
	/// </summary>
	public bool HasCheckpointForStage(int s, RiftConfig.STEP step) {
		foreach (RiftTutorialLine line in riftTutorialLines) {
			if (line.StageCheckpoint == s && line.StageCheckpointStep == step) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the first line matching both the stage index and the step, with the same last-line
	/// fallback as GetLineInOrder. ShowTutorial calls it only after HasCheckpointForStage has
	/// confirmed a match.
	/// </summary>
	public RiftTutorialLine GetCheckpointForStage(int s, RiftConfig.STEP step) {
		foreach (RiftTutorialLine line in riftTutorialLines) {
			if (line.StageCheckpoint == s && line.StageCheckpointStep == step) {
				return line;
			}
		}
		return riftTutorialLines[riftTutorialLines.Count - 1];
	}

	/// <summary>
	/// A current rift that is not a tutorial counts as done. Otherwise done means stage index above
	/// 2 (stage number 4 or more) or order above 24, the last scripted order. Example: stage number
	/// 3 with order 10 gives stage 2, not done; order 25 is done at any stage.
	/// </summary>
	public bool IsTutorialDone(int stage, int order) {
		if (RiftMng.Instance != null && RiftMng.Instance.CurrentRift != null && !RiftMng.Instance.CurrentRift.IsTutorial) {
			return true;
		}
		return stage > 2 || order > 24;
	}
}
