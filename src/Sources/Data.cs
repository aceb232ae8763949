using System.Collections.Generic;

/// <summary>
/// Dictionary for data exchange with server.
/// </summary>
public class Data
{
    /// <summary>
    /// Wraps the dictionary it is given without copying, so changes made through Data show in the
    /// caller's dictionary and the other way round.
    /// </summary>
    private Dictionary<string, object> data = new Dictionary<string, object>();

    /// <summary>
    /// Gets the data dictionary.
    /// </summary>
    /// <value>The data dictionary.</value>
    public Dictionary<string, object> DataDict
    {
        get { return data; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Data"/> class with a dictionary content.
    /// </summary>
    /// <param name="content">The data dictionary content.</param>
    public Data(Dictionary<string, object> content)
    {
        data = content;
        if (data == null)
        {
            data = new Dictionary<string, object>();
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Data"/> class with an object content.
    /// </summary>
    /// <param name="content">The data object content.</param>
    public Data(object content)
    {
        // Anything that is not a Dictionary<string, object>, including null, lists and numbers,
        // becomes an empty dictionary.
        data = content as Dictionary<string, object>;
        if (data == null)
        {
            data = new Dictionary<string, object>();
        }
    }

    /// <summary>
    /// Replaces the content.
    /// </summary>
    /// <param name="content">The data dictionary content.</param>
    public void SetData(Dictionary<string, object> content)
    {
        data = content;
        if (data == null)
        {
            data = new Dictionary<string, object>();
        }
    }

    /// <summary>
    /// Add content in existing content.
    /// </summary>
    /// <param name="content">The data object content.</param>
    public void AddData(Dictionary<string, object> content)
    {
        foreach (KeyValuePair<string, object> p in content)
        {
            // Dictionary.Add throws ArgumentException if a key already exists.
            data.Add(p.Key, p.Value);
        }
    }

    /// <summary>
    /// Add data available with singe key/value pair to existing data.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="value">The value.</param>
    public void AddSingleData(string key, object value)
    {
        data.Add(key, value);
    }

    /// <summary>
    /// Remove data available with key.
    /// </summary>
    /// <param name="key">The key.</param>
    public void RemoveData(string key)
    {
        if (data.ContainsKey(key))
        {
            data.Remove(key);
        }
    }

    /// <summary>
    /// Gets the data for the current object.
    /// </summary>
    /// <returns>Gives back the main content with is a dictionary.</returns>
    public Dictionary<string, object> GetData()
    {
        return data;
    }
    
    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
        string s = "";
        foreach (KeyValuePair<string, object> entry in data)
        {
            s += "{" + entry.Key + "=" + entry.Value.ToString() + "} ";
        }
        return s;
    }

    /// <summary>
    /// Gets the specified key data.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns>Value associated to the key.</returns>
    public object Get(string key)
    {
        // Throws KeyNotFoundException for a missing key; Get<T> does not.
        return data[key];
    }
    /// <summary>
    /// Gets the specified key data and cast the data.
    /// </summary>
    /// <typeparam name="T">Type of the data wanted.</typeparam>
    /// <param name="key">The key.</param>
    /// <returns>Returns the value cast in the type.</returns>
    public T Get<T>(string key)
    {
        // A missing key returns default(T), for example 0 for int or null for string. The stored
        // value must be convertible by Convert.ChangeType, so a nested dictionary cannot be read
        // this way.
        if (Exist(key))
        {
            return (T)System.Convert.ChangeType(data[key], typeof(T));
        }
        else
        {
            return default(T);
        }
        
    }

    /// <summary>
    /// Creates a new data with the specified key data as content.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns>A new data with the specific key data as content.</returns>
    public Data GetData(string key)
    {
        // A missing key throws, as in Get; a value that is not a dictionary gives an empty Data.
        return new Data(Get(key));
    }

    /// <summary>
    /// Determines if key exists in the data.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns><c>true</c> if the key exists, <c>false</c> otherwise.</returns>
    public bool Exist(string key)
    {
        return data.ContainsKey(key);
    }

    /// <summary>
    /// Determines if the data is null or not.
    /// </summary>
    /// <returns><c>true</c> if the data is null, <c>false</c> if the data is correctly set.</returns>
    public bool IsNull()
    {
        return data == null;
    }

    /// <summary>
    /// Change a key name according to the server response.
    /// </summary>
    /// <param name="oldKey">The old key.</param>
    /// <param name="newKey">The new key.</param>
    public void ChangeKey(string oldKey, string newKey)
    {
        // Does nothing if oldKey is absent or newKey is taken, so an existing value is never
        // overwritten; {"login": 5} becomes {"name": 5}.
        if (Exist(oldKey) && !Exist(newKey))
        {
            object v = Get(oldKey);
            data.Remove(oldKey);
            data.Add(newKey, v);
        }
    }
}
