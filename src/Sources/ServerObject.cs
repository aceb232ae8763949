using System.Reflection;
using System;
using System.Collections.Generic;

/// <summary>
/// Handled all objects received from the server,
/// reads Data to automatically construct the object with the corresponding keys and value.
/// </summary>
public abstract class ServerObject
{
    protected Data rawData;

    /// <summary>
    /// Gets the raw data.
    /// </summary>
    /// <value>The raw data.</value>
    public Data RawData
    {
        get { return rawData; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ServerObject"/> class.
    /// </summary>
    protected ServerObject()
    {
    }

    /// <summary>
    /// Sets the data.
    /// </summary>
    /// <param name="data">The ws data.</param>
    public virtual void SetData(Data data)
    {
        // A null Data is ignored and leaves the object unchanged.
        if (data != null)
        {
            // Raw data is recorded before any field is set, so SetSpecificData overrides can read
            // RawData.
            AddToRawData(data);
            foreach (string key in data.GetData().Keys)
            {
                // A key fills a field only if it matches the field name exactly, case included;
                // every other key goes straight to SetSpecificData.
                FieldInfo fieldInfo = GetType().GetField(key, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
                if (fieldInfo == null)
                {
                    SetSpecificData(key, data.GetData()[key]);
                }
                else
                {
                    object v = fieldInfo.GetValue(this);
                    object vData = data.GetData()[key];
                    try
                    {
                        if (fieldInfo.FieldType != vData.GetType())
                        {
                            // Converts server types to the field type, for example long to int. A
                            // failure here, such as a dictionary for a class-typed field, is
                            // caught below and leaves the field unchanged.
                            vData = Convert.ChangeType(vData, fieldInfo.FieldType);
                        }

                        if (v != vData)
                        {
                            fieldInfo.SetValue(this, vData);
                        }

                        //Always call set specific data to update specific data that can't be cast automatically
                        SetSpecificData(key, data.GetData()[key]);
                    }
                    catch (Exception)
                    {
                        SetSpecificData(key, data.GetData()[key]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// When data need to be treated specifically.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="value">The value.</param>
    protected virtual void SetSpecificData(string key, object value)
    {

    }

    /// <summary>
    /// Adding textual values to an internal container for data retrieval easily
    /// Overwrites data if a key already exists
    /// </summary>
    /// <param name="data">List of key value pair data to add.</param>
    protected virtual void AddToRawData(Data data)
    {
        // Repeated SetData calls merge: keys in the new data replace old ones, while keys missing
        // from it are kept.
        if (rawData == null)
        {
            rawData = new Data(null);
        }
        foreach (KeyValuePair<string, object> entry in data.GetData())
        {
            if (rawData.Exist(entry.Key))
            {
                rawData.RemoveData(entry.Key);
            }
            rawData.AddSingleData(entry.Key, entry.Value);
        }
    }
}
