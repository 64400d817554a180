/*
 * Attaches an inspector-set integer to a GameObject, with no behaviour.
 */
using UnityEngine;

public class AnimalController : MonoBehaviour{
    public int animalNumber;
}
