/*
 * Moves and spins the object every frame by fixed vectors. With useDeltaTime the vectors are per
 * second; otherwise they are per frame, so speed then depends on frame rate.
 */
using UnityEngine;

public class TranslateAndRotate : MonoBehaviour
{
    #region Variables
    [SerializeField] private Vector3 translationVector = Vector3.zero;
    [SerializeField] private Vector3 rotationVector = Vector3.zero;
    [SerializeField] private bool useDeltaTime = true;
    #endregion

    #region Built-In
    protected void Update()
    {
        transform.localPosition += translationVector * (useDeltaTime ? Time.deltaTime : 1);
        transform.localRotation *= Quaternion.Euler(rotationVector * (useDeltaTime ? Time.deltaTime : 1));
    }
	#endregion
}
