// Stand-in for PlayMaker (HutongGames.Extensions): src/ imports this namespace but calls nothing in it.
namespace HutongGames.Extensions
{
    /// <summary>Present only so that the namespace exists for src/'s using directive.</summary>
    public static class NamespaceAnchor { }
}
