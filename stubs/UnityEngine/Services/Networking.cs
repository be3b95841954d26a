// Stand-in for UnityEngine.Networking (Unity engine): src/ only imports the namespace; nothing goes online.
namespace UnityEngine.Networking
{
    public class UnityWebRequest { }
}
