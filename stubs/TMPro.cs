// Stand-in for TextMesh Pro (TMPro): the world-space label's text.
using UnityEngine;

namespace TMPro
{
    public class TextMeshPro : MonoBehaviour
    {
        [SerializeField] string m_text = "";
        [SerializeField] Color m_fontColor = Color.white;
        public string text { get => m_text; set => m_text = value ?? ""; }
        public Color color { get => m_fontColor; set => m_fontColor = value; }
    }
}
