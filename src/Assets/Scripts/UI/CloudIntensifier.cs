/*
 * Raises the material's _Intensity by 0.005 each frame until it reaches about 10.
 */
using UnityEngine;

public class CloudIntensifier : MonoBehaviour
{
    private float intensity = 0;

	void Update()
    {
        if (intensity < 10)
            intensity += 0.005f;

        this.GetComponent<Renderer>().material.SetFloat("_Intensity", intensity);
	}
}
