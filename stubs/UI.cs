// Stand-in for Unity's UI and events, written for OpenWorldExplorer because Unity can't run here:
// the components hold their values and draw nothing.

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private UnityAction calls;

        public void AddListener(UnityAction call)
        {
            calls += call;
        }

        public void Invoke()
        {
            if (calls != null)
            {
                calls();
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Color color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        public bool raycastTarget = true;
        public Sprite sprite;
    }

    public class Text : Component
    {
        public string text = "";
    }

    public class Button : Component
    {
        public Events.UnityEvent onClick = new Events.UnityEvent();
    }
}
