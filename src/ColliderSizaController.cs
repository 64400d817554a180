/*
 * Stores a horizontal width that WaterStates.AlignBlocks adds between consecutive blocks.
 */
using UnityEngine;

public class ColliderSizaController : MonoBehaviour
{
    public float size;
}
