/*
 * Authors' library: component helpers on GameObject, in the global namespace so every script
 * sees them.
 */
using UnityEngine;

public static class GameObjectExtensions
{
    /// <summary>
    /// Returns the T already on the object, or adds one, so repeated calls give the same component.
    /// </summary>
    public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
    {
        T component = gameObject.GetComponent<T>();
        if (component == null)
        {
            component = gameObject.AddComponent<T>();
        }
        return component;
    }
}
