/*
 * Empty scriptable-object bases for balance data; the validation variant adds an overridable
 * Validate hook that does nothing.
 */
using FullInspector;
using UnityEngine;

namespace Balance {
    public class BalanceObject : BaseScriptableObject {
    }

    public class BalanceObjectWithValidation : BalanceObject {
        protected override void OnEnable() {
            base.OnEnable();
        }

        public virtual void Validate() {
        }
    }
}
