using UnityEngine;
/// <summary>
/// RiftTutorialLine : Class that holds the line for the Rift Tutorial
/// </summary>
public class RiftTutorialLine : MonoBehaviour
{
    /// <summary>Placement of the line in the tutorial sequence</summary>
    private int order;
    /// <summary>Assigns the text to an NPC</summary>
    private RiftConfig.TUTORIAL_NPC npc;
    /// <summary>Action tied to this Tutorial Line</summary>
    private RiftConfig.TUTORIAL_ACTION action;
    /// <summary>Addresses what the checkpoint will be for this line</summary>
    private int stageCheckpoint;
    /// <summary>Step is the player is supposed to be at for the checkpoint</summary>
    private RiftConfig.STEP stageCheckpointStep;
    /// <summary>Text to be displayed in the textbox</summary>
    private string talkString;
    
    /// <summary>
    /// These accessors are read-only, and only the constructor assigns the fields, so a line never
    /// changes after it is built.
    /// </summary>
    public int Order { get { return order; } }
    public RiftConfig.TUTORIAL_NPC NPC { get { return npc; } }
    public RiftConfig.TUTORIAL_ACTION Action { get { return action; } }
    public int StageCheckpoint { get { return stageCheckpoint; } }
    public RiftConfig.STEP StageCheckpointStep { get { return stageCheckpointStep; } }
    public string TalkString { get { return talkString; } }

    // Create RiftTutorialLine with all the added stuff
    public RiftTutorialLine(int o, RiftConfig.TUTORIAL_NPC n, RiftConfig.TUTORIAL_ACTION a, int sC, RiftConfig.STEP sCS, string tS)
    {
        // Values are stored exactly as passed, with no range checks. Order and StageCheckpoint
        // accept any int, and the text may be null.
        order = o;
        npc = n;
        action = a;
        stageCheckpoint = sC;
        stageCheckpointStep = sCS;
        talkString = tS;
    }
}
