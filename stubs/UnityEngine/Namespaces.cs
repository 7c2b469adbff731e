// Engine stand-in (UnityEngine.Events, UnityEngine.AddressableAssets): the placeholder namespaces the mod names in
// using lines and uses nothing from, those that no other stand-in file holds. Each holds one type, because a namespace
// with no type does not reach the mod's assembly. The other placeholders stand in MainPlugin.cs (KingEnums,
// NS_KingModUtilities.Networking), Run.cs (EntityStates.Toolbot, EntityStates.BeetleQueenMonster,
// EntityStates.Huntress), R2API.cs (R2API.Networking, R2API.Networking.Interfaces) and BepInEx.cs
// (BepInEx.Configuration).
namespace UnityEngine.Events
{
    public delegate void UnityAction();
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables { }
}
