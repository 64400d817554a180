/*
 * One rebus cell. Show makes its letter visible and selects the child at letterIndex, which
 * RebusGame takes from the clicked keyboard button.
 */
using EduUtils.Visual;
using UnityEngine;

namespace Games.cap2.cap2game1
{
    public class RebusCell : MonoBehaviour
    {
        
        [SerializeField]
        private ObjectSequence letterSequence,selfSequence;
        
        
        public void Show(int letterIndex)
        {
            letterSequence.gameObject.SetActive(true);
            letterSequence.setCurrentChildIndex(letterIndex);
        }

        
    }
}
