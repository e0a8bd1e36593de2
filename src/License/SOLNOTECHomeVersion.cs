/*
 * Finds the Crestron Home version by sending the "set version" console command and matching
 * "Crestron Home x.y…" or "Home x.y…" in the reply. A found version is cached for good. A failed
 * read is retried on later calls, up to three attempts in all, after which "" stays for the life
 * of the process. One static lock serialises every read.
 */
using System;
using Crestron.SimplSharp;
using System.Text.RegularExpressions;

namespace SOLNOTEC.License
{
    /// <summary>
    /// Obtains the version of Crestron Home the driver runs on.
    /// </summary>
    public static class SOLNOTECHomeVersion
    {
        public static Action<string> onConsole;
        public static Action<string, Exception> onException;

        private static int _major;

        private static int _minor;

        /// <summary>
        /// Counts console queries; ReadVersion stops querying once this reaches three.
        /// </summary>
        private static int _attempts;

        private static readonly object _lock = new object();

        private static string _version = "";

        /// <summary>
        /// Returns the version of Crestron Home, or "" while it is not known; the console is
        /// queried on at most three calls.
        /// </summary>
        public static string version()
        {
            onConsole?.Invoke("SOLNOTEC CrestronHomeVersion version()");

            lock (_lock)
            {
                ReadVersion();

                return _version;
            }
        }

        /// <summary>
        /// Returns true if Crestron Home is the same or above; returns <paramref name="unknown"/>
        /// while the version is not known.
        /// </summary>
        public static bool atLeast(int major, int minor, bool unknown = false)
        {
            onConsole?.Invoke(string.Format("SOLNOTEC CrestronHomeVersion atLeast(major - {0}) minor - {1}", major, minor));

            lock (_lock)
            {
                ReadVersion();

                if (_version == string.Empty)
                {
                    return unknown;
                }

                // Example: with version 3.14, atLeast(3, 10) is true, and with 2.9 it is false.
                return _major > major || (_major == major && _minor >= minor);
            }
        }

        private static void ReadVersion()
        {
            if (_version != string.Empty || _attempts >= 3)
            {
                return;
            }

            _attempts++;

            onConsole?.Invoke(string.Format("SOLNOTEC CrestronHomeVersion ReadVersion(version) {0}", _attempts));

            try
            {
                var response = string.Empty;

                // The command's return value is only logged; whether the reply matches decides
                // success.
                var ok = CrestronConsole.SendControlSystemCommand("set version", ref response);

                var match = MatchVersion(response);

                onConsole?.Invoke(string.Format("SOLNOTEC CrestronHomeVersion ReadVersion version - {0}, {1}", ok, match.Success));

                if (!match.Success)
                {
                    return;
                }

                // For "Crestron Home 4.2.5", group 1 is "4.2.5", major is 4 and minor is 2. A
                // parse overflow is caught below and counts as a failed attempt.
                _major = int.Parse(match.Groups[2].Value);
                _minor = int.Parse(match.Groups[3].Value);
                _version = match.Groups[1].Value;
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTEC CrestronHomeVersion ReadVersion version exception", ex);
            }
        }

        private static Match MatchVersion(string response)
        {
            onConsole?.Invoke("SOLNOTEC CrestronHomeVersion MatchVersion(string)");

            var match = Match.Empty;

            // The longer prefix is tried first; "Home " is the fallback and also matches other
            // text containing that word.
            foreach(var item in new[] { @"Crestron Home ", @"Home " })
            {
                match = Regex.Match(response ?? string.Empty, Regex.Escape(item) + @"((\d+)\.(\d+)[\d\.]*)");
                if (match.Success)
                {
                    break;
                }
            }

            return match;
        }
    }
}
