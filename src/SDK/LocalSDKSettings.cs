/*
 * Editor-side settings asset that keeps a serialized list of ids and exposes the first as
 * ActiveId. In play mode it also shows an inspector button that sends a manual invite to the
 * running SDK object. The SDK forwards that invite to every receiver subscribed through
 * SDK.Subscribe.
 */
using System;
using System.Collections.Generic;
using FullInspector;
using SDK;
using UnityEngine;

namespace SDK
{
    public class LocalSDKSettings : BaseScriptableObject
    {
        [SerializeField]
        private List<string> Ids;
        public bool OverrideUserId { get; private set; }

        /// <summary>
        /// When the list is empty, this creates an id made of an "em:" prefix and a new GUID, then
        /// returns the first entry. The created id is added to the serialized list, so later reads
        /// return the same value.
        /// </summary>
        public string ActiveId
        {
            get
            {
                if (Ids.Count == 0)
                {
                    Ids.Add("em:" + Guid.NewGuid().ToString());
                }
                return Ids[0];
            }
        }

        public bool Emulate { get; private set; }
        public string PlatformUserId { get; private set; }
        public FriendInfo MyInfo { get; private set; }
        public Dictionary<ulong, FriendInfo> Friends { get; private set; }

        [FullInspector.InspectorShowIf("ShowInviteButton")]
        [SerializeField]
        private string InviteMessage;

        /// <summary>
        /// Used by InspectorShowIf, so the invite message field and the button appear only while
        /// the application is playing.
        /// </summary>
        private bool ShowInviteButton
        {
            get
            {
                return UnityEngine.Application.isPlaying;
            }
        }

        [FullInspector.InspectorButton]
        [FullInspector.InspectorShowIf("ShowInviteButton")]
        private void RecieveInvite()
        {
            // FindObjectOfType returns null when no SDK component exists, and Unity's bool test
            // then takes the else branch.
            var sdk = FindObjectOfType<SDK>();
            Log.e("TODO");
            if (sdk)
            {
                ((IInviteReciever)sdk).RecieveInvite("ManualInvite", InviteMessage, true);
            }
            else
            {
                Log.e("SDK not initialized");
            }
        }
    }
}
