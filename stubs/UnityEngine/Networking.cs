// Engine stand-in (UnityEngine.Networking): NetworkServer; one process is host and player, so the server is active.
namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        public static bool active = true;
    }
}
