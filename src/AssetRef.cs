/*
 * Wraps one serialized Unity asset reference and converts implicitly to it, with a null wrapper
 * giving null.
 */
using UnityEngine;

public class AssetRef<T> where T : Object {
    [SerializeField]
    private T Object;

    public T Ref => Object;

    public static implicit operator T(AssetRef<T> assetRef) {
        return assetRef == null ? null : assetRef.Object;
    }
}
