/*
 * Asks the server for rooms in the events_only group and passes them, as Room objects, to an
 * optional callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EventsHandler : MonoBehaviour
{
	public static void LoadEventRooms(Action<List<Room>> onEventRoomsLoaded)
	{
		List<Room> eventRooms = new List<Room>();
		
		APICall apiCall = new APICall("rooms.list", new Dictionary<string,object>()
		{
			{ "group", "events_only"},
		}, (data, errors) => {
			// Without a rooms key the callback gets an empty list.
			if(data.Exist("rooms"))
			{
				foreach(System.Object room in data.Get<List<System.Object>>("rooms"))
				{
					eventRooms.Add(new Room(new Data(room)));
				}
			}

			if(onEventRoomsLoaded != null)
				onEventRoomsLoaded(eventRooms);
		}, null);
		
		API.DoSingleApiCall(apiCall);
	}
}
