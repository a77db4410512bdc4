/*
 * Holds inspector settings: an app id, a manager object, a status flag and two text fields. Its
 * Awake does nothing.
 */
using BellaNo;
using UnityEngine;
using UnityEngine.UI; 

namespace BellaNo
{
    public class ValdeTroRestarter : MonoBehaviour
    {
        public uint AppId;
        public GameObject ValdeTroSdkManager;
        public bool ShowApiStatus;
        public Text ApiStatus;
        public Text ApiInfo;
        bool SkipSdkRestarter = false;

        void Awake()
        {
        }
    }
}
