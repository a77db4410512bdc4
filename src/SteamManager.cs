using Steamworks;
using UnityEngine;

/// <summary>
/// Starts the Steam API, runs its callbacks every frame and shuts it down with the object.
/// </summary>
public class SteamManager : MonoBehaviour
{
    public static uint AppID;

    public static bool Initialized { get; private set; }

    private void Awake()
    {
        Initialized = SteamAPI.Init();
        if (!Initialized)
        {
            Debug.LogError("SteamAPI.Init() failed for app " + AppID);
        }
    }

    private void Update()
    {
        if (Initialized)
        {
            SteamAPI.RunCallbacks();
        }
    }

    private void OnDestroy()
    {
        if (Initialized)
        {
            SteamAPI.Shutdown();
            Initialized = false;
        }
    }
}
