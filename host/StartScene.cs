// Builder of the main menu scene (StartScene) (filled in by issue 3).
namespace Host
{
    public static class StartScene
    {
        public static void Build()
        {
        }
    }
}
