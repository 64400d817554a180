/*
 * Lays out a word in a row of letter slots. Create only sets a flag. The next Update clears it,
 * hides all slots, then shows the first word.Length slots, each set to the child whose name's
 * third '_'-separated part equals the uppercased character. Child indexes come from the first
 * slot, so all slots need its child order and there must be at least word.Length slots. An unknown
 * character logs an error and shows child 0.
 */
using EduUtils.Visual;
using UnityEngine;

namespace Games.cap8.cap8game1
{
    public class WordCreatorHelper : MonoBehaviour
    {
        [SerializeField]
        private string word;
        [SerializeField]
        private ObjectSequence[] letters;
        public bool create = false;

        void Update()
        {
            if (create)
            {
                create = false;
                foreach (var letter in letters)
                {
                    letter.gameObject.SetActive(false);
                }

                for (int i = 0; i < word.Length; i++)
                {
                    letters[i].gameObject.SetActive(true);
                    letters[i].setCurrentChildIndex(GetLetterIndex(word[i].ToString()));
                }
            }
        }

        private int GetLetterIndex(string letter)
        {
            foreach (GameObject obj in letters[0].children)
            {
                if (obj.name.Split('_')[2] == letter.ToUpper())
                {
                    return obj.transform.GetSiblingIndex();
                }
            }
            Debug.LogError("Letter not found: " + letter);
            return 0;
        }

        public void Create()
        {
            create = true;
        }
    }
}
