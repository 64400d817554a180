/*
 * Turns a sprite tile into a toggle. A mouse-down on its ObjectSequence flips the selected state,
 * tints the sprite grey or white, and raises a select or deselect event carrying the current
 * child's name. Listeners decide what a selection means and call Lock, which blocks clicks and
 * later applies the found colour, or Unlock, which clears both lock and selection and restores
 * white.
 */
using EduUtils.Events;
using EduUtils.Visual;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Games.cap5.cap5game1
{
    public class Tile : MonoBehaviour
    {
        [SerializeField] public ObjectSequence tileSequence;
        [SerializeField] private SpriteRenderer tileRenderer;

        private bool _isSelected;
        [SerializeField] private bool _isLocked;
        private readonly Color _selectedColor = new(.7f, .7f, .7f);
        private readonly Color _foundColor = new(0.7647059f, 0.9882354f, 0.5176471f);
        public event UnityAction<Tile, string> OnTileSelect;
        public event UnityAction<Tile, string> OnTileDeselect;

        private void Awake()
        {
            // Hooks the click handler when the object wakes, so tileSequence must already be
            // assigned; the mouse component is added at runtime rather than in the scene.
            tileSequence.gameObject.AddComponent<SequenceMouseEvent>().MouseEvent += OnTileClick;
        }
        
        private void OnTileClick(ObjectSequence target, MouseEventType type)
        {
                   // A locked tile ignores clicks entirely and raises no event.
                   if(type!=MouseEventType.MOUSE_DOWN || IsLocked) return;
                   IsSelected = !IsSelected;
                   if (IsSelected)
                   {
                       // The event carries the name of the child shown at click time; it fires
                       // before the recolour below.
                       OnTileSelect?.Invoke(this, tileSequence.CurrentChild.name);
                   }else OnTileDeselect?.Invoke(this, tileSequence.CurrentChild.name);
                   OnSelect(IsSelected);
         }
        public bool IsSelected
        {
            get => _isSelected;
            set => _isSelected=value;
        }

        public bool IsLocked
        {
            get => _isLocked;
            set => _isLocked = value;
        }

        public void Lock()
        {
            // Repeated Lock calls start only one coroutine; the selected flag is left as it is.
            if(IsLocked) return;
            IsLocked = true;
            StartCoroutine(OnLockCoroutine());
        }

        public void Unlock()
        {
            IsLocked = false;
            _isSelected = false;
            tileRenderer.color = Color.white;
        }

        private IEnumerator OnLockCoroutine()
        {
            // Waits one fixed step so the found colour is applied after the selection colour set
            // in the same click. A tile unlocked meanwhile stays white.
            yield return new WaitForFixedUpdate();
            if (IsLocked) tileRenderer.color = _foundColor;
        }
        
        
        private void OnSelect(bool isSelected)
        {
            tileRenderer.color = isSelected ? _selectedColor : Color.white;
        }
    }
}
