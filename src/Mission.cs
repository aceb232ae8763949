/*
 * Describes a mission (name, description, icon, points, quantity, category, end date, preceding
 * mission and guidance action) together with its requirements. The constructor makes sure the
 * incoming data has a requirements entry before loading it. SetSpecificData then makes sure that
 * entry has a packsIDs list, defaulting to a list holding 160, before building the
 * MissionRequirements from it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Mission : ServerObject
{
    protected int id;
    protected string name;
    protected string description;
    protected string iconName;
    protected int points;
    protected int quantity;
    protected int categoryID;
    protected int dateEnd;
    protected int missionBeforeID;
    protected MissionRequirements requirements;
    protected int guidanceActionID;

    public int ID
    {
        get 
        {
            return id;
        }
    }

    public string Name
    {
        get 
        {
            return name;
        }
    }

    public string Description
    {
        get 
        {
            return description;
        }
    }

    public string IconName
    {
        get
        {
            return iconName;
        }
    }

    public int Points
    {
        get 
        {
            return points;
        }
    }

    public int Quantity
    {
        get
        {
            return quantity;
        }
    }

    public int CategoryID
    {
        get
        {
            return categoryID;
        }
    }

    public int DateEnd
    {
        get
        {
            return dateEnd;
        }
    }

    public int MissionBeforeID
    {
        get
        {
            return missionBeforeID;
        }
    }

    public MissionRequirements Requirements
    {
        get
        {
            return requirements;
        }
    }

    public MissionsConfig.ACTION Action
    {
        get
        {
            // The stored integer is cast straight to the enum. C# allows the result to be a value
            // that matches none of the enum's named members.
            return (MissionsConfig.ACTION)guidanceActionID;
        }
    }
    
    public Mission(Data data)
    {
        // The default is added to the caller's Data object itself, before SetData, so the data
        // always carries a requirements entry even when none was sent.
        if (!data.Exist("requirements"))
        {
            data.AddSingleData("requirements", new Dictionary<string, object>{
                { "packsIDs", new List<int>{ 160 } }
            });
        }
        SetData(data);
    }

    protected override void SetSpecificData(string key, object value)
    {
        // Only the requirements key is handled here, and no key is forwarded to the base hook.
        if (key.Equals("requirements"))
        {
            Data reqData = new Data(value);
            if (!reqData.Exist("packsIDs"))
            {
                reqData.AddSingleData("packsIDs", new List<int>{ 160 });
            }
            requirements = new MissionRequirements(reqData);
        }
    }

}
