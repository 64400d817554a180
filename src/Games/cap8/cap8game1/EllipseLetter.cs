/*
 * A target that shows either a letter or a decoy and reports bullet hits. SetLetter with index 0
 * stores the letter and sets the nested letterSequence to the matching child. Any other index
 * switches this sequence to that child and randomizes the decoy picture inside. A trigger from a
 * collider tagged "bullet" raises OnLetterDestroy with the stored letter and whether the current
 * child is 0, then destroys the target. Update cancels the root's z rotation each frame.
 */
using DG.Tweening;
using EduUtils.Events;
using EduUtils.Visual;
using UnityEngine;
using UnityEngine.Events;

namespace Games.cap8.cap8game1
{
    public class EllipseLetter : ObjectSequence
    {
        [SerializeField]
        private ObjectSequence letterSequence = null;

        private string _currentLetter;

        public event UnityAction<string, bool> OnLetterDestroy;

        private void Start()
        {
            gameObject.AddComponent<ColliderEventSystem>().TriggerEntered += EllipseLetterTriggerEntered;
        }

        private void EllipseLetterTriggerEntered(ColliderEventSystem eventtarget, Collider2D other)
        {
            if (other.CompareTag("bullet"))
            {
                OnLetterDestroy?.Invoke(_currentLetter, this.CurrentChildIndex == 0);
                Destroy(gameObject);
            }
        }

        public void SetLetter(string letter, int index)
        {
            if (index == 0)
            {
                _currentLetter = letter;
                letterSequence.setCurrentChildIndex(GetLetterIndex(letter));
            }
            else
            {
                setCurrentChildIndex(index);
                var animalSequence = CurrentChild.GetComponent<ObjectSequence>();
                animalSequence.setRandomCurrentChildIndex();
            }
        }

        private int GetLetterIndex(string letter)
        {
            foreach (GameObject obj in letterSequence.children)
            {
                // Matches the third '_'-separated part of a child's name against the uppercased
                // letter; with no match the letter shows child 0.
                if (obj.name.Split('_')[2] == letter.ToUpper())
                {
                    return obj.transform.GetSiblingIndex();
                }
            }
            return 0;
        }

        void Update()
        {
            var parentAngles = transform.root.eulerAngles;
            var objectAngles = transform.localEulerAngles;
            objectAngles.z = -parentAngles.z;
            transform.localEulerAngles = objectAngles;
        }
    }
}
