// Stand-in for UnityEngine.SceneManagement, UnityEngine.Assertions and UnityEngine.Analytics (the
// engine is not available here): the game's files name these namespaces in using directives but
// call nothing in them, so each holds one empty class of Unity's so that the directive resolves.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager { }
}

namespace UnityEngine.Assertions
{
    public static class Assert { }
}

namespace UnityEngine.Analytics
{
    public static class Analytics { }
}
