/*
 * Has empty Start and Update, so it does nothing at run time.
 */
using UnityEngine;

public class Immortal : MonoBehaviour
{
    #region Variables
    #endregion

    #region Built-In
    void Start()
    {

    }

    void Update()
    {

    }
    #endregion
}
