/*
 * Holds a time-limited boost for one character: a boost item type, a multiplier, start and end
 * timestamps and the battle rules it applies to, built from server data through SetData. Its
 * SetSpecificData override rewrites the raw battlerules list into the display names the game uses.
 */
using System;
using System.Collections.Generic;
using static RestClient;

public class CardBoost : ServerObject {

    protected int id_character;
    protected string booster_item;
    protected int multiplier;
    protected List<String> battlerules;
    protected long date_start;
    protected long date_end;

    public int CharacterID => id_character;
    public string BoostType => booster_item;
    public int Multiplier => multiplier;
    public List<string> Battlerules => battlerules;
    public long StartTimestamp => date_start;
    public long EndTimestamp => date_end;

    public CardBoost(Data data) {
        SetData(data);
    }

    /// <summary>
    /// Only the battlerules key is processed, and base.SetSpecificData is not called, so this
    /// override does nothing for any other key. Each call builds a new list, so a repeated key
    /// keeps only the last list received.
    /// </summary>
    protected override void SetSpecificData(String key, Object value) {        
        if (key.Equals("battlerules")) {
            this.battlerules = new List<string>();
            foreach (Object bRule in value as List<Object>) {//Transformer les battlerules de serveur (en anglais) en battlerules valide en jeu (traduit elles sont probablement... Mais c'est pas grave!)
                // The value must be a List<Object>; any other type makes the as cast null and the
                // foreach throw. Non-string entries and unknown strings are kept as their ToString
                // text, so the output has one entry per server entry; e.g. ["elo", "custom"]
                // becomes ["EFC", "custom"].
                if(bRule is string) {
                    switch (bRule as string) {
                        case "tutorial":
                        this.battlerules.Add("Dojo");
                        break;
                    case "training":
                    this.battlerules.Add("Training");
                    break;
                    case "tourney":
                        this.battlerules.Add("Tourney");
                        break;
                    case "survivor":
                        this.battlerules.Add("Survivor");
                        break;
                    case "events":
                        this.battlerules.Add("Events");
                        break;
                    case "coliseum":
                        this.battlerules.Add("Coliseum");
                        break;
                    case "therift":
                        this.battlerules.Add("The Rift");
                        break;
                    case "teamdraft":
                        this.battlerules.Add("Team Draft");
                        break;
                    // Two server names can share a display name: normal and freefight both give
                    // Free Fight, and elo and efc both give EFC.
                    case "normal":
                    case "freefight":
                        this.battlerules.Add("Free Fight");
                        break;
                    case "elo":
                    case "efc":
                        this.battlerules.Add("EFC");
                        break;
                    default:
                        this.battlerules.Add(bRule.ToString());
                        break;
                    }
                }
                else {
                    this.battlerules.Add(bRule.ToString());
                }
            }
        }
    }
}
