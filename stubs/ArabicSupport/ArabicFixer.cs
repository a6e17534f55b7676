// Stand-in for the ArabicSupport library: only imported by the game (LevelMenu's using directive); the languages in use
// are left to right, so nothing of it is called.
namespace ArabicSupport
{
}
