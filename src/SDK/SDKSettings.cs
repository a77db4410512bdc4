/*
 * Settings asset that SDK.GetOrCreate loads from Resources. It lists the selectable SDK creators
 * and holds the single-player, chat-filter, achievement and stat settings the SDK wrapper reads.
 */
using FullInspector;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SDK
{
    public class SDKSettings : BaseScriptableObject
    {
        public const string OriginalProductName = "ImNotAMonster";

        [SerializeField]
        private string SDKName;

        [InspectorName("SDKs (first will be used if SDK name not set properly)")]
        [SerializeField]
        [InspectorOrder(0)]
        private ISDKImplementationCreator[] SDKs;

        /// <summary>
        /// Picks the creator whose Name equals SDKName; an empty or unmatched name falls back to
        /// the first entry, so SDKs needs at least one element. For example, "Mobile" selects
        /// MobileSDK's creator.
        /// </summary>
        public ISDKImplementationCreator SDK
        {
            get
            {
                if (String.IsNullOrEmpty(SDKName))
                    return SDKs[0];

                var item = SDKs.Find(s => s.Name == SDKName);
                if (item == null) item = SDKs[0];
                return item;
            }
        }

        public bool IsSinglePlayer { get; private set; }

        public bool FilterChatWords { get; private set; }

        public List<Achievement> Achievements { get; private set; }

        public string[] Stats { get; private set; }
    }
}
