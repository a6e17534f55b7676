// Builder of the generic mountain level used for every normal level (filled in by issue 4).
namespace Host
{
    public static class LevelScene
    {
        public static void Build(string sceneName)
        {
        }
    }
}
