/*
 * Exposes four static debug flags read from a ServerErrorEmulation asset in Resources. Each flag
 * is true only in a development build, when the asset exists and its matching field is ticked. In
 * other builds every flag reads false.
 */
using FullInspector;
using UnityEngine;

public class ServerErrorEmulation : BaseScriptableObject
{

    [SerializeField]
    private bool loginSteam; // = false
    [SerializeField]
    private bool linkCustomId; // = false
    [SerializeField]
    private bool getTitleData; // = false
    [SerializeField]
    private bool exectureCloudScript; // = false

    private static ServerErrorEmulation instance;

    /// <summary>
    /// Loads lazily. While the asset is missing, the null result leaves instance unset, so each
    /// access tries Resources.Load again.
    /// </summary>
    private static ServerErrorEmulation Instance
    {
        get
        {
            if (!instance)
            {
                instance = Resources.Load<ServerErrorEmulation>("ServerErrorEmulation");
            }
            return instance;
        }
    }

    private static bool Enabled
    {
        // Unity's implicit bool conversion of Instance is false when the asset could not be
        // loaded.
        get { return Debug.isDebugBuild && Instance; }
    }

    public static bool LoginSteam
    {
        get { return Enabled && Instance.loginSteam; }
    }

    public static bool LinkCustomId
    {
        get { return Enabled && Instance.linkCustomId; }
    }

    public static bool GetTitleData
    {
        get { return Enabled && Instance.getTitleData; }
    }

    public static bool ExecuteCloudScripte
    {
        get { return Enabled && Instance.exectureCloudScript; }
    }
}
