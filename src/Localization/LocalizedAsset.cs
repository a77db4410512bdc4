using UnityEngine;
using UnityEngine.UI;

namespace Localization {
    /// <summary>
    /// Shows the localized text of its key in the Text beside it.
    /// </summary>
    public class LocalizedAsset : MonoBehaviour {
        [SerializeField]
        private string Key;

        private void Start() {
            RefreshLocalization();
        }

        public void RefreshLocalization() {
            var text = GetComponent<Text>();
            if (text) {
                text.text = LC.T(Key);
            }
        }
    }
}
