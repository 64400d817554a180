/*
 * Turns clicks on keypad objects into one MathKeyPressed event. A number key reports its position
 * in numberKeys as the digit, and a special key reports a MathKeyType with the value -1.
 */
using UnityEngine;
using EduUtils.Events;
using System;

namespace MathUtil {
    public class MathKeyboard: MonoBehaviour {
        public delegate void MathKeyDelegate(MathKeyType keyType, int keyValue, GameObject key);

        public GameObject[] numberKeys;
        public GameObject AddKey, SubKey, MultiplyKey, DivideKey, DeleteKey, EqualKey;

        public event MathKeyDelegate MathKeyPressed;

        private GameObject[] specialKeys;

        private void Start()
        {
            // This order decides the reported type, because SpecialKeyClick casts a key's array
            // position to MathKeyType. Unassigned keys keep their slot, so later positions don't
            // shift.
            specialKeys = new GameObject[] { DeleteKey, AddKey, SubKey, MultiplyKey, DivideKey, EqualKey };

            foreach (var keyObj in specialKeys) {
                if (keyObj != null) {
                    keyObj.GetOrAddComponent<MouseEventSystem>().MouseEvent += SpecialKeyClick;
                }
            }

            foreach (var keyObj in numberKeys) {
                // Number keys must be ordered so that each key's array position is its digit.
                keyObj.GetOrAddComponent<MouseEventSystem>().MouseEvent += doNumberClick;
            }
        }

        private void doNumberClick(GameObject target, MouseEventType type)
        {
            if (type == MouseEventType.MOUSE_CLICK)
            {
                int index = Array.IndexOf(numberKeys, target);
                if (MathKeyPressed != null)
                {
                    MathKeyPressed(MathKeyType.NUMBER, index, target);
                }
            }
        }

        private void SpecialKeyClick(GameObject target, MouseEventType type) {
            if (type == MouseEventType.MOUSE_CLICK) {
                MathKeyType mType = (MathKeyType)Array.IndexOf(specialKeys, target);
                if (MathKeyPressed != null) {
                    MathKeyPressed(mType, -1, target);
                }
            }
        }
    }
}
