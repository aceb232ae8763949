/*
 * An empty component: no fields, no methods, no behavior of its own.
 */
using UnityEngine;

public class DontClearInLayout : MonoBehaviour
{

}
