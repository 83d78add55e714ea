// Stand-in for Unity's uGUI graphics (UnityEngine.UI): they hold their colour and sprite and draw nothing.
namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }
}
