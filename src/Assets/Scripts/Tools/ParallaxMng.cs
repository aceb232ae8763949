// Moves the layers of the enabled ParallaxObjects with the mouse: the offset is the mouse's horizontal distance from the screen's centre.
using System.Collections.Generic;
using UnityEngine;

public class ParallaxMng : MonoBehaviour
{
    public static ParallaxMng Instance;

    private List<ParallaxObject> parallaxObjects = new List<ParallaxObject>();

    public ParallaxMng()
    {
        Instance = this;
    }

    public void AddParallaxObject(ParallaxObject parallaxObject)
    {
        if (!parallaxObjects.Contains(parallaxObject))
            parallaxObjects.Add(parallaxObject);
    }

    public void RemoveParallaxObject(ParallaxObject parallaxObject)
    {
        parallaxObjects.Remove(parallaxObject);
    }

    private void Update()
    {
        float posX = Input.mousePosition.x - Screen.width / 2f;
        foreach (ParallaxObject parallaxObject in parallaxObjects.ToArray())
        {
            if (parallaxObject != null)
                parallaxObject.Refresh(posX);
        }
    }
}
