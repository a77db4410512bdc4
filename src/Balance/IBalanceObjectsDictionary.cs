/*
 * Looks up balance objects by guid, singly, typed or all of a type, and gives an object's guid and
 * name.
 */
using System.Collections.Generic;

namespace Balance {
    public interface IBalanceObjectsDictionary {
        string GetGuid(BalanceObject obj);

        string GetName(BalanceObject obj);

        BalanceObject Get(string guid);

        T Get<T>(string guid) where T : BalanceObject;

        List<T> Get<T>() where T : BalanceObject;
    }
}
