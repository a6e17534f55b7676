// Stand-in for FMOD for Unity (FMODUnity.StudioListener): the listener component placed on the camera; holds nothing.
using UnityEngine;

namespace FMODUnity
{
    public class StudioListener : MonoBehaviour
    {
    }
}
