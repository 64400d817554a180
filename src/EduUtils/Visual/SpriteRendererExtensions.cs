/*
 * Authors' library: colour helpers for sprite renderers.
 */
using UnityEngine;

namespace EduUtils.Visual
{
    public static class SpriteRendererExtensions
    {
        /// <summary>
        /// Sets the colour of this renderer and of every SpriteRenderer below it.
        /// </summary>
        public static void SetColorWithChildren(this SpriteRenderer spriteRenderer, Color color)
        {
            foreach (SpriteRenderer child in spriteRenderer.GetComponentsInChildren<SpriteRenderer>(true))
            {
                child.color = color;
            }
        }
    }
}
