// Stand-in for the Unity engine (UnityEngine.Canvas, CanvasGroup, CanvasRenderer; UnityEngine.UI.CanvasScaler):
// they hold their values; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public float scaleFactor = 1f;
        public int sortingOrder;
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] bool m_BlocksRaycasts = true;
        [SerializeField] bool m_IgnoreParentGroups;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
        public bool ignoreParentGroups { get { return m_IgnoreParentGroups; } set { m_IgnoreParentGroups = value; } }
    }

    public class CanvasRenderer : Component
    {
        Color color = Color.white;

        public float GetAlpha() { return color.a; }
        public void SetAlpha(float alpha) { color.a = alpha; }
        public Color GetColor() { return color; }
        public void SetColor(Color c) { color = c; }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }

        /// <summary>
        /// uiScaleMode and referenceResolution are only stored here and no scale is ever computed
        /// from the screen size. Unity computes the factor itself in ScaleWithScreenSize and
        /// ConstantPhysicalSize modes. Unity also copies it to the Canvas from its own update, not
        /// at once.
        /// </summary>
        [SerializeField] ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] float m_ScaleFactor = 1f;
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800f, 600f);

        public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; } }
        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }

        // Copied to the Canvas on the same object, as the engine's scaler does.
        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set
            {
                m_ScaleFactor = Mathf.Max(0.01f, value);
                Canvas canvas = GetComponent<Canvas>();
                if (canvas != null) canvas.scaleFactor = m_ScaleFactor;
            }
        }
    }
}
