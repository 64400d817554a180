/*
 * Keeps solved shapes as small copies parented to one slot transform, chosen by
 * curentCipherSlotIndex, which both methods read.
 */
using System.Collections.Generic;
using EduUtils.Visual;
using UnityEngine;

namespace Games.cap5.cap5game3
{
    public class UmbrellaCipher : MonoBehaviour
    {
        [SerializeField] private Transform[] cipherTransforms;
        [SerializeField] private int curentCipherSlotIndex=0;
        private List<Transform> _ciphers=new ();

        public void AddCipher(Transform cipher)
        {
            // The copy is placed at the slot, scaled to 0.3 under it, and its sprite is drawn at
            // sorting order 1, above sprites at lower orders.
            _ciphers.Add(Instantiate(cipher, cipherTransforms[curentCipherSlotIndex].position, Quaternion.identity));
            var lastAddedCipher = _ciphers[_ciphers.Count - 1];
            lastAddedCipher.SetParent(cipherTransforms[curentCipherSlotIndex]);
            lastAddedCipher.transform.localScale = new Vector3(0.3f, 0.3f, 0);
            lastAddedCipher.GetComponent<ObjectSequence>().CurrentChild.GetComponent<SpriteRenderer>().sortingOrder = 1;
        }

        public Transform GetCurrentCipherSlot()
        {
            return cipherTransforms[curentCipherSlotIndex];
        }

    }
}
