/*
 * Attaches an inspector-set integer index to a GameObject, with no behaviour.
 */
using UnityEngine;

public class ContentButton : MonoBehaviour {
    public int chapterPageIndex;
}
