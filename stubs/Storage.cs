// Stand-in for Microsoft.Xna.Framework.Storage (XNA 4.0 storage devices and containers).
// The game saves through EasyStorage (EasyStorage.cs), and ten of its files only have a `using` line for this
// namespace; no member is used. A namespace only reaches another assembly through a type, so it holds this one.
namespace Microsoft.Xna.Framework.Storage
{
    /// <summary>
    /// Unlike XNA, this namespace holds no StorageDevice or StorageContainer.
    /// </summary>
    internal static class StorageNamespace
    {
    }
}
