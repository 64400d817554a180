/*
 * Holds the shadow object shown while this syllable block is selected.
 */
using UnityEngine;

public class SilabeController : MonoBehaviour
{
    public GameObject shadow;
}
