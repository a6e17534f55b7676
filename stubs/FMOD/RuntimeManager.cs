// Stand-in for FMOD for Unity (FMODUnity.RuntimeManager): creates event instances by event path.
namespace FMODUnity
{
    public static class RuntimeManager
    {
        public static FMOD.Studio.EventInstance CreateInstance(string path)
        {
            return new FMOD.Studio.EventInstance(path);
        }
    }
}
