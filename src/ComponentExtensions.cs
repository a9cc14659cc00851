/*
 * Returns the T component on the same GameObject, adding one first when none is found.
 */
using UnityEngine;

public static class ComponentExtensions
{
    public static T GetOrAddComponent<T>(this Component component) where T : Component
    {
        T result = component.GetComponent<T>();
        if (result == null)
        {
            result = component.gameObject.AddComponent<T>();
        }
        return result;
    }
}
