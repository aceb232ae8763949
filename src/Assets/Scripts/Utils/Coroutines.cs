using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every coroutine runs on CoroutinesMng.Instance, so it stops when that object is disabled or
/// destroyed. With no instance, nothing starts or stops and c keeps its value.
/// </summary>
public class Coroutines 
{
    // Starts a coroutine on the CoroutinesMng instance, stopping the previously running coroutine if stored.
    // You should _always_ use this when before starting an overwrite-able coroutine.
    // The corotuine variable is the one that will get overwritten, backup this value before calling this function.
    public static void SecureStart(IEnumerator ie, ref Coroutine c)
    {
        // Make sure the corotuine manager instance exist
        if (CoroutinesMng.Instance == null) return;

        // Stop before start, so at most one coroutine per stored variable runs.
        CoroutinesMng.Instance.SecureStop(ref c);
        // Stored so that a later SecureStart or SecureStop on the same variable can stop it.
        c = CoroutinesMng.Instance.StartCoroutine(ie);
    }

    // Stops the coroutine and sets it's variable to null.
    // Use this carefully, you shouldn't stop a coroutine from outside of the class it is defined in.
    public static void SecureStop(ref Coroutine c)
    {
        // Make sure the corotuine manager instance exist
        if (CoroutinesMng.Instance == null) return;

        // Check that it is not null before stoping so we won't get the
        // UnityException: Coroutine couldn't be stoped because it is null
        // When trying to stop a coroutine that never started before.
        if (c != null)
        {
            CoroutinesMng.Instance.StopCoroutine(c);
        }
        // Cleared so that a later stop on the same variable does nothing.
        c = null;
    }

    // Starts a coroutine on the CoroutinesMng instance.
    // Use this only if your coroutine will not get into a loop and hang.
    // If you, or any function your coroutine use create a loop without a yield command,
    // the Unity instance will hang and will need to be killed with the Task Manager.
    public static void FreeStart(IEnumerator ie)
    {
        // Make sure the corotuine manager instance exist
        if (CoroutinesMng.Instance == null) return;

        // No handle is kept, so this run can only end by itself or with the manager's other
        // coroutines.
        CoroutinesMng.Instance.StartCoroutine(ie);
    }
}
