// Stand-in for UnityEngine.Assertions (Unity engine): src/ only imports the namespace.
namespace UnityEngine.Assertions
{
    public static class Assert { }
}
