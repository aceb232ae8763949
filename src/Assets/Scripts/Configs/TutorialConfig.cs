/*
 * Groups the enums that tutorial steps pick from: action, cursor, highlight, character, screen
 * corner and awaited input. Every enum except POSITION starts with NONE at 0, so unset fields
 * default to NONE.
 */
using UnityEngine;

public class TutorialConfig : MonoBehaviour
{
    public enum ACTION
    {
        NONE,
        DISCORD_POPUP,
    }

    public enum CURSOR
    {
        NONE,
        HAND,
        HAND_FROM_UNDER,
    }

    public enum HIGHLIGHT
    {
        NONE,
    }

    public enum NPC
    {
        NONE,
        KATE,
        QUBIK,
        MORPHUN,
    }

    public enum POSITION
    {
        TOP_RIGHT,
        TOP_LEFT,
        BOTTOM_RIGHT,
        BOTTOM_LEFT,
    }

    public enum WAITFORACTION
    {
        NONE,
        START_TOUCHING_SCREEN,
    }
}
