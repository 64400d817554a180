/*
 * Authors' library: a bar whose length follows a percentage. The bar transform (this object's when
 * unset) is laid out at full length in the scene; precentage / 100, clamped to 0..1, scales it along
 * x (or y when vertical). The stored value itself is not capped.
 */
using System;
using UnityEngine;

namespace EduUtils.Visual
{
    public class ScalingBar : MonoBehaviour
    {
        [SerializeField] private Transform bar;
        [SerializeField] private bool vertical;
        [SerializeField] private float _precentage = 100f;

        [NonSerialized] private Vector3 _fullScale;
        [NonSerialized] private bool _fullScaleKnown;

        public float precentage
        {
            get => _precentage;
            set
            {
                _precentage = value;
                Refresh();
            }
        }

        private void Awake()
        {
            Refresh();
        }

        private void Refresh()
        {
            Transform target = bar != null ? bar : transform;
            if (!_fullScaleKnown)
            {
                _fullScale = target.localScale;
                _fullScaleKnown = true;
            }
            float fill = Mathf.Clamp01(_precentage / 100f);
            Vector3 scale = _fullScale;
            if (vertical)
            {
                scale.y *= fill;
            }
            else
            {
                scale.x *= fill;
            }
            target.localScale = scale;
        }
    }
}
