// Stand-in for Unity Standard Assets image effects (UnityStandardAssets.ImageEffects.Grayscale): a camera effect
// component whose enabled state is all that matters here; nothing is rendered.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class Grayscale : MonoBehaviour
    {
    }
}
