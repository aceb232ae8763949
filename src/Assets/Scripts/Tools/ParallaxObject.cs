/*
 * Registers with ParallaxMng while enabled. On each Refresh, it shifts every layer's local x
 * opposite to posX, moving deeper layers further.
 */
using UnityEngine;

public class ParallaxObject : MonoBehaviour
{
    public float magnitude = 0.1f;
    public float layerMagnitude = 0.1f;
    public Transform[] layers;

    private void OnEnable()
    {
        ParallaxMng.Instance.AddParallaxObject(this);
    }
    private void OnDisable()
    {
        ParallaxMng.Instance.RemoveParallaxObject(this);
    }
    public void Refresh(float posX)
    {
        // Layer n is placed at -posX * magnitude * layerMagnitude * n. With the defaults of 0.1
        // and posX 10, layer 1 goes to -0.1 and layer 2 to -0.2.
        int layerN = 1;
        foreach(Transform transf in layers)
        {
            transf.localPosition = new Vector2(posX * (magnitude * (layerMagnitude * layerN)) * -1, transf.transform.localPosition.y);
            layerN++;
        }
    }
}
