/*
 * A plain stand-in for UnityEngine.UI, which no registry here serves: the components that the
 * plugin adds, holding the values set on them. Nothing is drawn and no input is cast.
 */
namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Color color = new Color(1f, 1f, 1f);
        public bool raycastTarget = true;
    }

    public class CanvasScaler : Component
    {
        public enum ScaleMode
        {
            ConstantPixelSize
        }

        public ScaleMode uiScaleMode;
        public float scaleFactor = 1f;
        public float referencePixelsPerUnit = 100f;
    }

    public class GraphicRaycaster : Component
    {
    }
}
