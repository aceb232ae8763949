/*
 * Loads the reward calendar days and claims one day's rewards through the advent endpoints of the
 * game API. Each returned entry is turned into a model object before the list reaches a callback.
 * On an error response, the first error is shown in a popup and the callback is skipped.
 */
using System;
using System.Collections.Generic;

public class RewardsCalendarHandler
{
    /// <summary>
    /// Sends no arguments and builds one RewardsCalendarDay per entry of Days, in response order.
    /// </summary>
    public static void GetCalendar(Action<List<RewardsCalendarDay>> onGet)
    {
        const string EndPoint = "advent.get";

        API.DoSingleApiCall(new APICall(EndPoint, null, (data, errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.GetErrors()[0].Message);
                return;
            }
            List<RewardsCalendarDay> result = new List<RewardsCalendarDay>();
            foreach (var v in data.Get("Days") as List<object>)
            {
                result.Add(new RewardsCalendarDay(new Data(v)));
            }
            
            if (onGet != null)
            {
                onGet(result);
            }
        }));
    }

    /// <summary>
    /// Claims one calendar day by its ID. The Reward objects built from the Rewards list are passed
    /// to onGet.
    /// </summary>
    public static void ClaimRewards(RewardsCalendarDay rCD, Action<List<Reward>> onGet)
    {
        const string EndPoint = "advent.claim";
        var kwargs = new Dictionary<string, object>
        {
            { "id", rCD.ID }
        };

        API.DoSingleApiCall(new APICall(EndPoint, kwargs, (data, errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                GenericPopupView.Instance.Show(T._("Error"), errors.GetErrors()[0].Message);
                return;
            }
            List<Reward> result = new List<Reward>();
            foreach (var v in data.Get("Rewards") as List<object>)
            {
                result.Add(new Reward(new Data(v)));
            }
            
            if (onGet != null)
            {
                onGet(result);
            }
        }));
    }
}
