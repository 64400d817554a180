/*
 * Reveals a rebus's letters column by column. Each RebusColl child is one word, filled cell by
 * cell through ShowRebusLetter. When a column reports complete, the index moves to the next column
 * and OnCollComplete fires so the game can load the next word.
 */
using EduUtils.Visual;
using UnityEngine;
using UnityEngine.Events;

namespace Games.cap2.cap2game1
{
    public class Rebus : MonoBehaviour
    {
        
        
        [ReadOnly]
        [SerializeField]
        private RebusColl[] rebusColls;

        private int _rebusCollIndex;

        private int _cellIndex;

        public event UnityAction OnCollComplete;
        
        private RebusColl _currentColl;

        /// <summary>
        /// Collects the columns and fills their cell arrays before the game calls InitRebus.
        /// </summary>
        private void Awake()
        {
            rebusColls = GetComponentsInChildren<RebusColl>();
            
            foreach (RebusColl coll in rebusColls)
            {
                coll.Init();
            }
        }

        public void InitRebus()
        {
            if (_currentColl)
            {
                _currentColl.Activate(false);
            }
            _currentColl = rebusColls[_rebusCollIndex];
            _currentColl.Activate(true);
        }

        public void ShowRebusLetter(int letterIndex)
        {
            
            rebusColls[_rebusCollIndex].Activate(_cellIndex,letterIndex); 
            _cellIndex++;

            if (rebusColls[_rebusCollIndex].IsComplete)
            {
                Debug.Log("Coll complete");
                // Advanced before the event is raised, so a handler that calls InitRebus
                // highlights the next column.
                _rebusCollIndex++;
                _cellIndex = 0;
                OnCollComplete?.Invoke();
            }
        }

        
    }
}
