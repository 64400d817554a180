/*
 * One word column of a rebus. It holds its cells, reveals letters by cell index and toggles a
 * border that marks it as the active column.
 */
using EduUtils.Visual;
using UnityEngine;
using UnityEngine.Serialization;

namespace Games.cap2.cap2game1
{
    public class RebusColl : MonoBehaviour
    {
        [field: FormerlySerializedAs("letterKeys")]
        [field: SerializeField]
        [field: ReadOnly]
        public RebusCell[] Cells { get; private set; }

        /// <summary>
        /// This is the index of the last cell, not a count: with 4 cells it is 3, so Activate(3, …)
        /// sets IsComplete.
        /// </summary>
        public  int CellsCount => Cells.Length - 1;
        
        [SerializeField]
        private GameObject border;

        public bool IsComplete;

        
        private void Awake()
        {
            // Looked up by child name when not assigned; Activate(bool) repeats the lookup, so it
            // works whichever of the two runs first.
            if (!border)
            {
                border = transform.Find("border").gameObject;
            }
            border.SetActive(false);
        }

        public void Init()
        {
            Cells = GetComponentsInChildren<RebusCell>();
        }
        
        public void Activate(int index, int letterIndex)
        {
            Cells[index].Show(letterIndex);
            IsComplete = index >= CellsCount;
        }

        public void Activate(bool activate)
        {
            if (!border)
            {
                border = transform.Find("border").gameObject;
            }
            border.SetActive(activate);
        }
    }
}
