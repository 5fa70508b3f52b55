// Stand-in for the Unity engine: UnityEngine.UI Text and Image.
namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = "";
        public int fontSize = 14;
    }

    public class Image : MonoBehaviour
    {
        public Texture mainTexture = new Texture2D { name = "UnityWhite" };
    }
}
