/*
 * A clickable numbered bone. A mouse click raises OnBoneSelected with the shown number and the
 * bone itself, unless the bone is locked. SetBoneNumber reuses the bone for a new number,
 * restoring its start position and scale and unlocking it, while Lock hides it.
 */
using UnityEngine;
using EduUtils.Events;
using UnityEngine.Events;
using EduUtils.Visual;

namespace Games.cap1.cap1game3
{
    public class ClickableBone : ObjectSequenceNumberDisplay
    {
    
        public event UnityAction<int, ClickableBone> OnBoneSelected;
        private Vector3 _initialPosition;
        private bool _isLocked;

        void Awake()
        {
            // The click handler and the start position are set up only in play mode.
            if (Application.isPlaying)
            {
                this.gameObject.AddComponent<MouseEventSystem>().MouseEvent += OnBoneClick;
                _initialPosition = transform.localPosition;
            }
            
        }

        private void OnBoneClick(GameObject target, MouseEventType type)
        {
            if (type == MouseEventType.MOUSE_CLICK && !_isLocked)
            {
                OnBoneSelected?.Invoke(currentNumber,this);
            }
            
        }

        public void SetBoneNumber(int number)
        {
            setNumber(number);
            transform.localPosition = _initialPosition;
            transform.localScale = Vector3.one;
            _isLocked = false;
        }


        public void Lock()
        {
            _isLocked = true;
            gameObject.SetActive(false);
        }
      
    }
}
