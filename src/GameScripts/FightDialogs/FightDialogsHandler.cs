/*
 * Fetches the character dialogues for the current battle or the current rift from the game API and
 * passes them to the caller's callback as a list. Both methods read the ID from a manager
 * singleton when they are called, so a battle or rift must already be current. The callback
 * receives a list on both the error path and the success path.
 */
using System;
using System.Collections.Generic;

public class FightDialogsHandler
{
    /// <summary>
    /// Sends the current battle's ID and turns each returned entry into a CharacterDialogue. The
    /// results keep the order of the response.
    /// </summary>
    public static void GetDialogsForBattle(Action<List<CharacterDialogue>> onDialogsReceived)
    {
        const string EndPoint = "characterdialogues.getForBattle";
        var kwargs = new Dictionary<string, object>
        {
            { "id", BattleMng.Instance.CurrentBattle.ID }
        };

        API.DoSingleApiCall(new APICall(EndPoint, kwargs, (data, errors) =>
        {
            // When the response has errors, the callback still runs, but with an empty list.
            // Callers therefore hear back on failure too.
            if (errors != null && errors.HasErrors())
            {
                if (onDialogsReceived != null)
                {
                    onDialogsReceived(new List<CharacterDialogue>());
                }
                return;
            }
            List<CharacterDialogue> result = new List<CharacterDialogue>();
            // If the CharacterDialogues key is missing, the callback gets an empty list. Each
            // entry is wrapped in Data before CharacterDialogue reads it.
            if (data.Exist("CharacterDialogues"))
            {
                foreach (object v in (data.Get("CharacterDialogues") as List<object>))
                {
                    result.Add(new CharacterDialogue(new Data(v)));
                }
            }

            if (onDialogsReceived != null)
            {
                onDialogsReceived(result);
            }
        }));
    }

    /// <summary>
    /// Follows the same flow as GetDialogsForBattle, including the empty list on error. It sends
    /// the current rift's ID to the rift endpoint instead.
    /// </summary>
    public static void GetDialogsForTheRift(Action<List<CharacterDialogue>> onDialogsReceived)
    {
        const string EndPoint = "characterdialogues.getForTheRift";
        var kwargs = new Dictionary<string, object>
        {
            { "id", RiftMng.Instance.CurrentRift.ID }
        };

        API.DoSingleApiCall(new APICall(EndPoint, kwargs, (data, errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                if (onDialogsReceived != null)
                {
                    onDialogsReceived(new List<CharacterDialogue>());
                }
                return;
            }
            List<CharacterDialogue> result = new List<CharacterDialogue>();
            if (data.Exist("CharacterDialogues"))
            {
                foreach (object v in (data.Get("CharacterDialogues") as List<object>))
                {
                    result.Add(new CharacterDialogue(new Data(v)));
                }
            }

            if (onDialogsReceived != null)
            {
                onDialogsReceived(result);
            }
        }));
    }
}
