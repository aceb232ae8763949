/*
 * Describes one step of a tutorial: its order, dialog text, speaking NPC, and its position,
 * action, cursor, awaited-action and highlight settings. Most settings default to NONE, and the
 * position defaults to TOP_RIGHT. Cursor positions and the highlight rectangle are not constructor
 * arguments; they are set afterwards, the cursor list through SetCursorPos.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialLine
{
    #region Variables
    private int orderInTutorial;
    /// <summary>
    /// Starts as an empty list, so a line that never sets cursor positions has an empty list rather
    /// than null.
    /// </summary>
    private List<Vector2> cursorPos = new List<Vector2>();
    private string dialog;
    private TutorialConfig.NPC npc;
    private TutorialConfig.POSITION position;
    private TutorialConfig.ACTION action;
    private TutorialConfig.CURSOR cursor;
    private TutorialConfig.WAITFORACTION waitForAction;
    private TutorialConfig.HIGHLIGHT highlight;
    private Rect highlightRect;
    #endregion

    #region Accessors
    public int OrderInTutorial { get { return orderInTutorial; } }
    public string Dialog { get { return dialog; } }
    public TutorialConfig.NPC NPC { get { return npc; } }
    public TutorialConfig.POSITION Position { get { return position; } }
    public TutorialConfig.ACTION Action { get { return action; } }
    public TutorialConfig.CURSOR Cursor { get { return cursor; } }
    public List<Vector2> CursorPos { get { return cursorPos; } set { cursorPos = value; } }
    public TutorialConfig.WAITFORACTION WaitForAction { get { return waitForAction; } }
    public TutorialConfig.HIGHLIGHT Highlight { get { return highlight; } }
    public Rect HighlightRect
    {
        get { return highlightRect; }
        set { highlightRect = value; }
    }
    #endregion

    public TutorialLine(int o, string d, TutorialConfig.NPC n,
        TutorialConfig.POSITION p = TutorialConfig.POSITION.TOP_RIGHT,
        TutorialConfig.ACTION a = TutorialConfig.ACTION.NONE,
        TutorialConfig.CURSOR c = TutorialConfig.CURSOR.NONE,
        TutorialConfig.WAITFORACTION w = TutorialConfig.WAITFORACTION.NONE,
        TutorialConfig.HIGHLIGHT h = TutorialConfig.HIGHLIGHT.NONE)
    {
        orderInTutorial = o;
        dialog = d;
        npc = n;
        position = p;
        action = a;
        cursor = c;
        waitForAction = w;
        highlight = h;
    }

    public TutorialLine SetCursorPos(List<Vector2> pos)
    {
        // Keeps the caller's list itself rather than a copy, and returns this so the call can be
        // chained onto the constructor.
        cursorPos = pos;
        return this;
    }
}
