/*
 * Authors' library: shows the object's sprites in grey. On Awake every SpriteRenderer on the object
 * and below it is given the grayscale material (shader "EDU/Grayscale"). Removing the component
 * does not give the old material back; callers restore it.
 */
using UnityEngine;

namespace EduUtils.Visual
{
    public class EDUGrayscale : MonoBehaviour
    {
        public const string ShaderName = "EDU/Grayscale";

        private static Material _grayscaleMaterial;

        private void Awake()
        {
            if (_grayscaleMaterial == null)
            {
                _grayscaleMaterial = new Material(Shader.Find(ShaderName));
            }
            foreach (SpriteRenderer spriteRenderer in GetComponentsInChildren<SpriteRenderer>(true))
            {
                spriteRenderer.material = _grayscaleMaterial;
            }
        }
    }
}
