// Stand-in for the Unity UI API (UnityEngine.UI.Graphic, MaskableGraphic, Text, Image): holders of colour, text and
// raycast target; CrossFadeAlpha fades the CanvasRenderer's alpha as Unity does.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        /// <summary>
        /// Setting the colour here only stores it; Unity's Graphic also marks its vertices dirty so
        /// it redraws.
        /// </summary>
        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                CanvasRenderer canvasRenderer = GetComponent<CanvasRenderer>();
                if (canvasRenderer == null) canvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                return canvasRenderer;
            }
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            canvasRenderer.StartAlphaTween(alpha, duration, ignoreTimeScale);
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = string.Empty;

        public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
    }

    public class Image : MaskableGraphic
    {
    }
}
