// Stand-in for the 2DxFX "Color" sprite effect (_2dxFX_Color, global namespace): a component the games
// switch on and off through Behaviour.enabled; the stand-in engine renders no effect.
using UnityEngine;

public class _2dxFX_Color : MonoBehaviour
{
}
