/*
 * Keeps prefab instances that are created inactive, fills the list with `amount` of them on Awake,
 * and hands them out through Get. An instance counts as free while it is inactive, so callers
 * claim one by activating it and give it back by deactivating it.
 */
using System.Collections.Generic;
using UnityEngine;

public class Pool : MonoBehaviour
{
    public delegate bool IsValidGameObjectFromPoolDelegate(GameObject go);

    [SerializeField] private Transform parent;
    [SerializeField] private GameObject prefab;
    [SerializeField] private bool willGrow;
    [SerializeField] private int amount;

    private void Awake()
    {
        Init();
    }

    private void Init()
    {
        pool = new List<GameObject>();
        for(int i = 0; i< amount; i++)
        {
            Spawn();
        }
    }

    private void Flush()
    {
        foreach(GameObject go in pool)
        {
            Destroy(go);
        }
        pool = null;
    }

    public GameObject Get(IsValidGameObjectFromPoolDelegate isValidGameObject = null)
    {
        for(int i = 0; i < pool.Count; i++)
        {
            if (!pool[i].activeInHierarchy)
            {
                // The optional filter can pass over free instances; the first inactive one it
                // accepts is returned.
                if (isValidGameObject == null || (isValidGameObject != null && isValidGameObject(pool[i]) ) )
                {
                    return pool[i];
                }
            }
        }

        if (willGrow)
        {
            // A grown instance is added to the list and returned still inactive.
            return Spawn();
        }

        return null;
    }

    private List<GameObject> pool = new List<GameObject>();
    
    private GameObject Spawn()
    {
        GameObject go = Instantiate(prefab, parent == null ? gameObject.transform : parent);
        go.SetActive(false);

        pool.Add(go);

        return go;
    }
}
