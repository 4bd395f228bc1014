// Stand-in for Unity's UI (UnityEngine, UnityEngine.UI) and TextMeshPro (TMPro): the text label
// the possess HUD creates and styles.
namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's abstract Graphic, built on UIBehaviour, this Graphic is concrete and a plain
    /// MonoBehaviour.
    /// </summary>
    public sealed class CanvasRenderer : Component
    {
    }

    public sealed class Material : Object
    {
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        MidlineLeft,
        MidlineRight
    }

    public sealed class TMP_FontAsset : UnityEngine.ScriptableObject
    {
    }

    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text;
        public float fontSize = 36f;
        public TMP_FontAsset font;
        public UnityEngine.Material fontSharedMaterial;
        public TextAlignmentOptions alignment;
    }
}
