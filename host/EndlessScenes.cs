// Builders of the endless base scene and its EL_ sub-scenes (filled in by issue 7).
namespace Host
{
    public static class EndlessScenes
    {
        public static void BuildBase()
        {
        }

        public static void BuildSubScene(string sceneName)
        {
        }
    }
}
