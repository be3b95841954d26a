// Stand-in for UnityEngine.SceneManagement (Unity engine): src/ only imports the namespace; the stand-in holds one scene.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager { }
}
