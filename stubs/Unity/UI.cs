// Stand-in for Unity's UI (UnityEngine.UI) Image, written for this project. Nothing is drawn: the
// game only turns images on and off (GUIManager), which the start program shows from `enabled`.

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
    }
}
