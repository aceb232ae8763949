using System.Reflection;
using UnityEngine;

/// <summary>What the Home scene wires that placeholders can't: the collection's filters panel and the
/// collection view share one FormatsUI (the filters' format button opens the view's formats popup).</summary>
public static class CollectionLinks
{
    public static GameObject Link(GameObject home)
    {
        var collection = home.GetComponent<HomeScene>().CollectionView;
        var field = typeof(FiltersUI).GetField("formatsUI", BindingFlags.Instance | BindingFlags.NonPublic);
        var placeholder = collection.FiltersUI.FormatsUI;
        field.SetValue(collection.FiltersUI, collection.FormatsUI);
        Object.Destroy(placeholder.gameObject);
        return home;
    }
}
