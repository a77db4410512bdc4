/*
 * Holds build version data for balance settings: a network protocol string set from outside, and
 * revision ids read by running version-control tools. UpdateRevision starts cmd.exe in the Unity
 * Assets folder, first for svn info and then for git. Each step has its own try block, so a
 * failure sets only that revision to "unavailable".
 */
using System.Diagnostics;
using Newtonsoft.Json;
using UnityEngine;

namespace Balance {
    public class RevisionVersion : BalanceObject {
        public string SvnRevision { get; private set; }
        public string GitRevision { get; private set; }

        public void UpdateRevision() {
            var info = new ProcessStartInfo {
                CreateNoWindow = true,
                FileName = "cmd.exe",
                WorkingDirectory = Application.dataPath,
                Arguments = "/c svn info",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };

            try {
                var process = Process.Start(info);
                // Reading to the end blocks until the tool closes its output. A missing svn
                // command does not throw here, because cmd.exe itself still starts and the output
                // is just empty.
                var value = process.StandardOutput.ReadToEnd();
                process.Dispose();

                // Keeps the text between the two labels, and Trim removes the surrounding
                // whitespace. For example, "Revision: 123\nNode Kind: dir" gives " 123\n", which
                // becomes "123". If either label is missing, the result is an empty string.
                value = getBetween(value, "Revision:", "Node Kind:");

                SvnRevision = value.Trim();
            } catch (System.SystemException ex) {
                LogModule<LogModuleConfigs.Global>.e(ex.Message);
                SvnRevision = "unavailable";
            }

            info = new ProcessStartInfo {
                CreateNoWindow = true,
                FileName = "cmd.exe",
                WorkingDirectory = Application.dataPath,
                Arguments = "/c git rev-parse --short HEAD",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };

            try {
                var process = Process.Start(info);
                var value = process.StandardOutput.ReadToEnd();
                process.Dispose();

                // The short hash is printed with a trailing newline, which Trim removes.
                GitRevision = value.Trim();
            } catch (System.SystemException ex) {
                LogModule<LogModuleConfigs.Global>.e(ex.Message);
                GitRevision = "unavailable";
            }
        }

        public static string getBetween(string strSource, string strStart, string strEnd) {
            if(strSource.Contains(strStart) && strSource.Contains(strEnd)) {
                int iStart = strSource.IndexOf(strStart, 0) + strStart.Length;
                // The end label is searched for only after the start label, so an earlier
                // occurrence of it is ignored.
                int iEnd = strSource.IndexOf(strEnd, iStart);

                return strSource.Substring(iStart, iEnd - iStart);
            }

            return string.Empty;
        }
    }

    public class VersionSettings : BalanceObject {
        public string NetworkProtocolVersion { get; private set; }

        public RevisionVersion Revision { get; private set; }

        public void SetNetworkProtocolVersion(string val)
        {
            NetworkProtocolVersion = val;
        }
    }
}
