/*
 * Builds paths under the persistent data folder.
 */
using System.IO;
using UnityEngine;

namespace Utils
{
    public static class PathUtils
    {
        /// <summary>
        /// The path under Application.persistentDataPath.
        /// </summary>
        public static string GetPath(string relative)
        {
            // A null relative gives the folder itself; a rooted relative replaces it, as
            // Path.Combine does.
            return Path.Combine(Application.persistentDataPath, relative ?? string.Empty);
        }
    }
}
