/*
 * Contract to load a Unity object of type T from a bundle path.
 */
using UnityEngine;

namespace I2.Loc
{
    #region Support Classes
    public interface IResourceManager_Bundles
    {
        T LoadFromBundle<T> (string path) where T : Object;
    }

    #endregion
}
