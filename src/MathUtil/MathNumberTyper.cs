/*
 * Shows a number typed on a MathKeyboard as a row of digit sequences, where child NoValueIndex
 * marks an empty slot. Number keys fill slots left to right, delete empties the last filled one,
 * and Value reads the slots back as an integer.
 */
using EduUtils.Visual;
using UnityEngine;

namespace MathUtil
{
    public class MathNumberTyper : MonoBehaviour
    {
        public MathKeyboard keyboard;
        public bool useBlinkers = false;

        public ObjectSequence[] digits;

        public int NoValueIndex = 10;

        public bool canType = true;
        [SerializeField, ReadOnly]
        protected int value = 0;

        /// <summary>
        /// Skips empty slots at the right end, then adds each slot from right to left times a
        /// growing power of ten, with empty slots inside counting as 0. Example: slots 4, 2, empty
        /// give 2 + 4*10 = 42; slots empty, 5, empty give 5.
        /// </summary>
        public int Value {
            get {
                int rez = 0;
                int power = 0;
                bool found = false;
                for (int i = digits.Length - 1; i >= 0; i --) {
                    if (!found) {
                        if (digits[i].CurrentChildIndex == NoValueIndex) {
                            continue;
                        } else {
                            found = true;
                        }
                    }

                    int val = (int)(digits[i].CurrentChildIndex == NoValueIndex ? 0 : digits[i].CurrentChildIndex);

                    if (power > 0) {
                        rez += val * (int)Mathf.Pow(10, power);
                    } else {
                        rez += val;
                    }
                    power++;
                }
                return rez;
            }
        }

        private int currentTypingIndex = 0;

        /// <summary>
        /// Empties every slot and starts typing again from the first one.
        /// </summary>
        public void Clear() {
            foreach (ObjectSequence seq in digits) {
                seq.setCurrentChildIndex(NoValueIndex);
            }
            value = Value;
            currentTypingIndex = 0;
        }

        private void Start()
        {
            if (keyboard != null) {
                // Only number and delete keys are handled; operator keys still raise events, but
                // they are ignored below.
                if (keyboard.DivideKey != null || keyboard.AddKey != null || keyboard.SubKey != null || keyboard.MultiplyKey != null) {
                    Debug.LogWarning("MathNumberTyper only supports numbers and delete, but the assigned keyboard has other keys, those will be ignored!");
                }

                keyboard.MathKeyPressed += Keyboard_MathKeyPressed;
            }

            showCarret();
        }

        private void OnDestroy()
        {
            if (keyboard != null) {
                keyboard.MathKeyPressed -= Keyboard_MathKeyPressed;
            }
        }

        private void Keyboard_MathKeyPressed(MathKeyType keyType, int keyValue, GameObject key)
        {
            if (!canType) {
                return;
            }
            if (keyType == MathKeyType.NUMBER) {
                if (currentTypingIndex < digits.Length) {
                    digits[currentTypingIndex].setCurrentChildIndex(keyValue);
                    value = Value;
                    currentTypingIndex++; 

                    showCarret();
                }
            } else if (keyType == MathKeyType.DELETE) {
                // At the first slot this clears slot 0 without moving back, so deleting on an
                // empty row changes nothing visible.
                if (currentTypingIndex > 0) {
                    currentTypingIndex --;
                }
                digits[currentTypingIndex].setCurrentChildIndex(NoValueIndex);
                value = Value;

                showCarret();
            }
        }

        private void showCarret() {
        }
    }
}
