// Stand-in for TextMeshPro's 3D text component (TMPro.TextMeshPro): it holds the text it is given; the
// stand-in engine draws nothing.
using UnityEngine;

namespace TMPro
{
    public class TextMeshPro : MonoBehaviour
    {
        [SerializeField] private string m_text = "";

        public string text
        {
            get => m_text;
            set => m_text = value ?? "";
        }
    }
}
