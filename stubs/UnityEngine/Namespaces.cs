// Engine stand-in: namespaces the mod names in using lines and uses nothing from.
namespace UnityEngine.Events
{
    public delegate void UnityAction();
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables { }
}
