using System.Linq;
using FullInspector;
using UnityEngine;

/// <summary>
/// NOTE: Make sure, that by the time SingletonScriptableObject.Instance property is accessed 
/// (from game script), 
/// there should be at least one asset of typeof(T) stored in a resources folder!!!
/// </summary>
public abstract class SingletonScriptableObject<T> : BaseScriptableObject where T : SingletonScriptableObject<T>
{
	static T instance;
    protected SingletonScriptableObject()
    {
        CRTPChecker.Check<T>(this);
    }
    public static T Instance
    {
		get
		{
			// The asset is found once and then cached for later calls.
			if (instance==null)
			{
				// Lookups are tried in order: the full type name as a path, then dots as folders
				// ("A.B.C" becomes "A/B/C"), then any asset of type T. An exception is thrown if
				// none is found.
				instance = Resources.Load<T>(typeof(T).FullName);
				if(instance==null)
				{
					instance = Resources.Load<T>(typeof(T).FullName.Replace(".", "/"));
				}
				if(instance==null)
				{
					instance = Resources.LoadAll<T>(string.Empty).FirstOrDefault();
				}
				if (instance == null)
					throw new System.Exception (string.Format ("{0} not found in resources", typeof(T).FullName));
			}
			return instance;
		}
    }
}
