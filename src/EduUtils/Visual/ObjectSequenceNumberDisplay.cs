/*
 * Authors' library: shows a whole number with one digit ObjectSequence per slot (children 0..9 =
 * the digits). Slots run from the most significant digit; the number is right-aligned and unused
 * leading slots are hidden, unless leadingZeros pads them with 0.
 */
using UnityEngine;

namespace EduUtils.Visual
{
    public class ObjectSequenceNumberDisplay : MonoBehaviour
    {
        /// <summary>
        /// The digit slots; when empty, the ObjectSequences on the direct children are used.
        /// </summary>
        public ObjectSequence[] numbers;

        [SerializeField] private bool leadingZeros;

        [SerializeField, ReadOnly] private int number;

        /// <summary>
        /// The number last set.
        /// </summary>
        public int currentNumber => number;

        public void setNumber(int value)
        {
            number = value;
            ObjectSequence[] slots = Slots();
            string digits = System.Math.Abs(value).ToString();
            if (leadingZeros)
            {
                digits = digits.PadLeft(slots.Length, '0');
            }
            if (digits.Length > slots.Length)
            {
                Debug.LogWarning(name + ": " + value + " has more digits than the " + slots.Length + " slots");
            }

            int firstDigitSlot = slots.Length - digits.Length;
            for (int i = 0; i < slots.Length; i++)
            {
                bool used = i >= firstDigitSlot;
                slots[i].gameObject.SetActive(used);
                if (used)
                {
                    slots[i].setCurrentChildIndex(digits[i - firstDigitSlot] - '0');
                }
            }
        }

        private ObjectSequence[] Slots()
        {
            if (numbers == null || numbers.Length == 0)
            {
                var found = new System.Collections.Generic.List<ObjectSequence>();
                for (int i = 0; i < transform.childCount; i++)
                {
                    ObjectSequence slot = transform.GetChild(i).GetComponent<ObjectSequence>();
                    if (slot != null)
                    {
                        found.Add(slot);
                    }
                }
                numbers = found.ToArray();
            }
            return numbers;
        }
    }
}
