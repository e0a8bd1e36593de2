/*
 * Decides whether debug logging is on for one driver. It is on from construction when atStart is
 * true. Otherwise it turns on when either of two file flags is set: one named after the assembly,
 * one shared under "SOLNOTEC". Start must be called to create and start those flags, and until
 * then only atStart counts. Each flag change re-evaluates the state; on a transition it prints to
 * the console, starts the logger when turning on and raises onChanged.
 */
using System;
using System.Reflection;
using Crestron.SimplSharp;
using SOLNOTEC.Support;

namespace SOLNOTEC.License
{
    public class SOLNOTECDebugSwitch : IDisposable
    {
        public Action<bool> onChanged;
        public Action<string, Exception> onException;
        public Action<string> onConsole;

        private bool _isOn;
        private string _driverVersion = "N/A";

        private SOLNOTECLogger _logger = new SOLNOTECLogger();

        private Assembly _assembly;
        private string _module;
        /// <summary>
        /// When true, UpdateState always computes on, so logging can never be switched off.
        /// </summary>
        private bool _atStart;

        private SOLNOTECFileFlag _driverFlag;
        private SOLNOTECFileFlag _globalFlag;

        public SOLNOTECDebugSwitch(Assembly assembly, string module, bool atStart)
        {
            _assembly = assembly;
            _module = module;
            _atStart = atStart;

            SetIsOn(atStart);

            if (isOn)
            {
                StartLogging();
            }
        }

        public SOLNOTECLogger Logger { get { return _logger; } }

        private void SetLogger(SOLNOTECLogger b) { _logger = b; }

        public bool isOn { get { return _isOn; } }
        private void SetIsOn(bool b) { _isOn = b; }

        public string driverVersion { get { return _driverVersion; } }
        private void SetDriverVersion(string b) { _driverVersion = b; }

        public void Dispose()
        {
            onConsole?.Invoke("SOLNOTEC debugSwitch Dispose()");

            _driverFlag?.Dispose();
            _globalFlag?.Dispose();

            Logger?.Stop();
        }

        /// <summary>
        /// An empty driver version is shown as "N/A". Both flags report changes to OnFlagChanged
        /// and errors to onException.
        /// </summary>
        public void Start()
        {
            var driverName = _assembly.GetName().Name;
            SetDriverVersion(SOLNOTECLicenseFiles.driverVersion(_assembly));
            if (driverVersion == string.Empty)
            {
                SetDriverVersion("N/A");
            }

            onConsole?.Invoke("SOLNOTEC debugSwitch Start() - " + driverName);

            if (_atStart)
            {
                CrestronConsole.PrintLine(_module + " - " + driverVersion + " started");
            }

            _driverFlag = new SOLNOTECFileFlag("License", driverName);
            _globalFlag = new SOLNOTECFileFlag("License", "SOLNOTEC");

            foreach (var flag in new[] { _driverFlag, _globalFlag })
            {
                flag.onException = OnFlagException;
                flag.onChanged = OnFlagChanged;
                flag.Start();
            }
        }

        public void Log(string message)
        {
            Logger.Log(message);
        }

        private void UpdateState()
        {
            onConsole?.Invoke("SOLNOTEC debugSwitch set()");

            // Flags that do not exist yet, before Start, count as not set.
            var shouldBeOn = _atStart || (_driverFlag?.isSet ?? false) || (_globalFlag?.isSet ?? false);

            if (shouldBeOn != isOn)
            {
                CrestronConsole.PrintLine(_module + " - " + driverVersion + " logging " + (shouldBeOn ? "ON" : "OFF"));

                SetIsOn(shouldBeOn);

                if (shouldBeOn)
                {
                    StartLogging();
                }

                onChanged?.Invoke(shouldBeOn);
            }
        }

        private void StartLogging()
        {
            Logger.Start();

            // An existing display handler is kept; only a missing one is replaced with console
            // output.
            if (Logger.displayMessage == null)
            {
                Logger.displayMessage = DisplayMessage;
            }
        }

        private void OnFlagException(string message, Exception ex)
        {
            onException?.Invoke(message, ex);
        }

        private void OnFlagChanged(bool isSet)
        {
            UpdateState();
        }

        private void DisplayMessage(string message)
        {
            CrestronConsole.PrintLine(_module + " - " + message);
        }
    }
}
