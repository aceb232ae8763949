/*
 * Keeps the first object of each name alive across scene loads and destroys later objects with the
 * same name, unless allowDuplicates lets them persist too.
 */
using UnityEngine;
using System.Collections.Generic;

public class DontDestroy : MonoBehaviour
{
    #region Variables
    public bool allowDuplicates = false;

    /// <summary>
    /// Static, so the names are remembered across scenes for the life of the app.
    /// </summary>
    static List<string> existingList = new List<string>();
    #endregion

    #region Built-In
    void Awake()
    {
        if (allowDuplicates || !existingList.Contains(gameObject.name))
        {
            Debug.Log("Don't destroy : " + gameObject.name);
            DontDestroyOnLoad(gameObject);
            existingList.Add(gameObject.name);
        }
        else
        {
            Destroy(gameObject);
        }
    }
    #endregion
}
