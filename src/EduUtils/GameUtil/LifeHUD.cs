/*
 * Authors' library: the lives display. Each direct child is one life icon, in sibling order; the
 * first lifes icons are shown and a lost life hides the last one shown.
 */
using UnityEngine;

namespace EduUtils.GameUtil
{
    public class LifeHUD : MonoBehaviour
    {
        [SerializeField] private int lifes = 3;

        private void Start()
        {
            ShowLifes();
        }

        /// <summary>
        /// Takes one life off and returns the lives left; it keeps counting below zero.
        /// </summary>
        public int decreaseLifes()
        {
            lifes--;
            ShowLifes();
            return lifes;
        }

        private void ShowLifes()
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(i < lifes);
            }
        }
    }
}
