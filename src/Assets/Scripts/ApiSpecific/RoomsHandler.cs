/*
 * Issues the room API calls: joining, leaving, listing online players and loading a room's
 * content. Each method sends one request and runs its optional callback only on success. On error
 * the join refreshes the status, the leave and player list log, and the content load just returns.
 * LoadRoomContent writes the reply into the Room it was given before signalling completion.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RoomsHandler
{
	public static void JoinRoom(long roomID, Action onRoomJoined)
	{
		var getParams = new Dictionary<string, object>();
		getParams.Add("id", roomID);

		API.DoSingleApiCall(new APICall("rooms.join", getParams, (Data data, ErrorsData errors) =>
		{
			if (errors != null && errors.HasErrors())
			{
				// A failed join requests the current status at once and skips onRoomJoined.
				StatusHandler.GetStatusNow();
				return;
			}

			if (onRoomJoined != null)
			{
				onRoomJoined();
			}
		}));
	}

	public static void LeaveRoom(Action onRoomLeft = null)
	{
		API.DoSingleApiCall(new APICall("rooms.leave", null, (Data data, ErrorsData errors) =>
		{
			if (errors != null && errors.HasErrors())
			{
				Debug.Log("Error while leaving room");
				return;
			}

			if (onRoomLeft != null)
			{
				onRoomLeft();
			}
		}));
	}

	public static void GetPlayersInRoom(Action<List<Player>> onPlayersLoaded)
	{
		API.DoSingleApiCall(new APICall("rooms.onlinePlayers", null, (Data data, ErrorsData errors) =>
		{
			if (errors != null && errors.HasErrors())
			{
				Debug.Log("Error while loading players in room");
				return;
			}

			List<Player> players = new List<Player>();
			// PlayersList is read without an Exist check, so a successful reply is expected to
			// contain it.
			foreach (object playerObject in data.Get<List<object>>("PlayersList"))
			{
				players.Add(new Player(new Data(playerObject)));
			}

			if (onPlayersLoaded != null)
			{
				onPlayersLoaded(players);
			}
		}));
	}

	public static void LoadRoomContent(Room room, Action onContentLoaded)
	{
		var getParams = new Dictionary<string, object>();
		getParams.Add("roomID", room.ID);

		API.DoSingleApiCall(new APICall("rooms.content", getParams, (Data data, ErrorsData errors) =>
		{
			if (errors != null && errors.HasErrors())
			{
				return;
			}

			// The given room is updated in place only when the reply contains Room;
			// onContentLoaded runs either way.
			if (data.Exist("Room"))
			{
				room.SetData(data.GetData("Room"));
			}

			if (onContentLoaded != null)
			{
				onContentLoaded();
			}
		}));
	}
}
