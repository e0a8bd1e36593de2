/*
 * Drives one Venstar thermostat over its local HTTP JSON API. Connect builds the HTTP client for
 * the base URL. GetSettings reads the root endpoint until an API version is known, then reads
 * "/settings" on every call. HandleCapabilities and HandleStatus turn that JSON into the base
 * class's modes, setpoint ranges and current values. Commands go the other way: UI values are
 * converted to the thermostat's own unit, posted as form data to "/control" or "/settings", and
 * the owner is then notified through dThermostat. A single lock guards client replacement, polling
 * and each post.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using Newtonsoft.Json.Linq;

namespace SOLNOTEC.Devices
{
    /// <summary>Driver for a single Venstar thermostat, reached over HTTP.</summary>
    public class VenstarThermostat : CPLLCHVACDevice
    {
        /// <summary>
        /// Labels for the smart modes; they are the keys added to smartModes and the values
        /// HandleStatus puts in currentSmart.
        /// </summary>
        public const string cSchedule = "Schedule";
        public const string cHold = "Hold";
        public const string cAway = "Away";

        /// <summary>
        /// Named values for the raw operating state that HandleStatus stores through SetState.
        /// </summary>
        public const int cStateIdle = 0;
        public const int cStateHeating = 1;
        public const int cStateCooling = 2;
        public const int cStateLockout = 3;
        public const int cStateError = 4;

        private readonly SOLNOTECVenstar _owner;
        private readonly object _lock = new object();
        private SOLNOTECHttp _http;
        /// <summary>
        /// Set on the first 401 response and never cleared in this class, so the PIN message
        /// reaches onError at most once per instance.
        /// </summary>
        private bool _pinErrorReported;
        /// <summary>
        /// HandleCapabilities fills the mode dictionaries with Add, and a repeated key would throw,
        /// so this flag makes it run only on the first successful settings read.
        /// </summary>
        private bool _capabilitiesLoaded;

        private string _url = string.Empty;
        /// <summary>
        /// Zero means the root endpoint has not yet given a version, and GetSettings keeps querying
        /// it while the value stays zero.
        /// </summary>
        private int _apiVersion;
        private string _type = string.Empty;
        private bool _apiCelsius;
        private int _apiMode;
        private int _apiFan;
        private double _heatApi;
        private double _coolApi;
        /// <summary>
        /// Used as the auto-mode gap until a "setpointdelta" value arrives.
        /// </summary>
        private double _delta = 2d;
        private int _state;
        private bool _fanRunning;
        private bool _schedule;
        private bool _away;
        /// <summary>
        /// Only the get/set pair below touches this counter; nothing else in this class changes it.
        /// </summary>
        private int _missedPolls;

        /// <summary>
        /// The key serves as ID, serial number and initial name; HandleStatus later replaces Name
        /// with the name the thermostat reports.
        /// </summary>
        internal VenstarThermostat(SOLNOTECVenstar owner, string key, string url)
        {
            _owner = owner;

            ID = key;
            SerialNumber = key;
            Manufacturer = "Venstar";
            Model = "ColorTouch";
            Name = key;

            hasThermostat = true;
            hasSync = true;
            // Heat and cool are handled as two separate setpoints.
            useSingleSetPoint = false;

            Connect(url);
        }

        /// <summary>base URL of the thermostat</summary>
        public string Url { get { return _url; } }
        private void SetUrl(string b) { _url = b; }

        /// <summary>API version the thermostat reported at connect time</summary>
        public int ApiVersion { get { return _apiVersion; } }
        private void SetApiVersion(int b) { _apiVersion = b; }

        /// <summary>thermostat type as reported by the thermostat</summary>
        public string Type { get { return _type; } }
        internal void SetType(string b) { _type = b; }

        /// <summary>true unless the thermostat reports itself as commercial</summary>
        public bool isResidential { get { return !string.Equals(Type, "commercial", StringComparison.OrdinalIgnoreCase); } }

        /// <summary>whether the thermostat's API works in Celsius</summary>
        public bool apiCelsius { get { return _apiCelsius; } }
        private void SetApiCelsius(bool b) { _apiCelsius = b; }

        /// <summary>raw system mode (0 = off, 1 = heat, 2 = cool, 3 = auto) as last read from the
        /// thermostat</summary>
        public int apiMode { get { return _apiMode; } }
        private void SetApiMode(int b) { _apiMode = b; }

        /// <summary>raw fan setting as last read from the thermostat</summary>
        public int apiFan { get { return _apiFan; } }
        private void SetApiFan(int b) { _apiFan = b; }

        /// <summary>heat setpoint, in the thermostat's native <c>apiCelsius</c> unit, as last read</summary>
        public double heatApi { get { return _heatApi; } }
        private void SetHeatApi(double b) { _heatApi = b; }

        /// <summary>cool setpoint, in the thermostat's native <c>apiCelsius</c> unit, as last read</summary>
        public double coolApi { get { return _coolApi; } }
        private void SetCoolApi(double b) { _coolApi = b; }

        /// <summary>minimum gap between cool and heat setpoints in auto mode, in the thermostat's
        /// native <c>apiCelsius</c> unit</summary>
        public double delta { get { return _delta; } }
        private void SetDelta(double b) { _delta = b; }

        /// <summary>raw operating state (0 = idle, 1 = heating, 2 = cooling, 3 = lockout,
        /// 4 = error) as last read from the thermostat</summary>
        public int state { get { return _state; } }
        private void SetState(int b) { _state = b; }

        /// <summary>whether the fan is currently running</summary>
        public bool fanRunning { get { return _fanRunning; } }
        private void SetFanRunning(bool b) { _fanRunning = b; }

        /// <summary>whether the schedule is active</summary>
        public bool schedule { get { return _schedule; } }
        private void SetSchedule(bool b) { _schedule = b; }

        /// <summary>whether away is active</summary>
        public bool away { get { return _away; } }
        private void SetAway(bool b) { _away = b; }

        internal int getMissedPolls() { return _missedPolls; }
        internal void setMissedPolls(int b) { _missedPolls = b; }

        public override string ToString()
        {
            return string.Format("{0} Name:{1} apiMode:{2} heatApi:{3} coolApi:{4} apiFan:{5} "
                + "state:{6} fanRunning:{7} schedule:{8} away:{9} humidity:{10} isAvailable:{11}",
                base.ToString(), Name, apiMode, heatApi, coolApi, apiFan, state, fanRunning,
                schedule, away, humidity, isAvailable);
        }

        internal void Connect(string url)
        {
            onConsole?.Invoke("SOLNOTEC VenstarThermostat " + Name + " Set() url - " + url);

            lock (_lock)
            {
                _http?.Dispose();

                SetUrl(url.EndsWith("/") ? url : url + "/");
                _http = new SOLNOTECHttp(false, true)
                {
                    onConsole = onConsole,
                    onException = onException,
                };
                _http.Link(Url, 5, "application/json");

                Uri uri;
                if (Uri.TryCreate(Url, UriKind.Absolute, out uri))
                {
                    Address = uri.IsDefaultPort ? uri.Host : string.Format("{0}:{1}", uri.Host, uri.Port);
                }
            }
        }

        /// <summary>
        /// The current client gets the new console action too; later clients take onConsole when
        /// Connect creates them.
        /// </summary>
        internal void setConsole(Action<string> action)
        {
            onConsole = action;

            // _http is read once into a local, so a Disconnect that clears the field between the
            // null check and the assignment cannot cause a null dereference.
            SOLNOTECHttp client = _http;
            if (client != null)
            {
                client.onConsole = action;
            }
        }

        /// <summary>
        /// Once the client is cleared, GetWebRequest returns null and PostWebRequest returns false
        /// until Connect runs again.
        /// </summary>
        internal void Disconnect()
        {
            onConsole?.Invoke("SOLNOTEC VenstarThermostat " + Name + " Disconnect()");

            lock (_lock)
            {
                _http?.Dispose();
                _http = null;
            }
        }

        /// <summary>
        /// Example: "/settings" with PIN "1234" gives "/settings?pin=1234". With no PIN the path is
        /// unchanged.
        /// </summary>
        private string AddPin(string path)
        {
            return string.IsNullOrEmpty(_owner.pin) ? path : path + "?pin=" + _owner.pin;
        }

        // Returns the parsed body of a successful response, otherwise null; a 401 is reported once.
        private JObject GetWebRequest(string path)
        {
            onConsole?.Invoke("SOLNOTEC VenstarThermostat " + Name + " GetWebRequest(path) - " + path);

            SOLNOTECHttp client = _http;
            if (client == null)
            {
                return null;
            }

            string body = client.getString(AddPin(path), 1);
            // A missing response object counts as ServiceUnavailable, which takes the null-return
            // branch below.
            var httpStatusCode = client.Response?.StatusCode ?? HttpStatusCode.ServiceUnavailable;

            if (httpStatusCode == HttpStatusCode.Unauthorized && !_pinErrorReported)
            {
                _pinErrorReported = true;
                _owner.onError?.Invoke(Name + " thermostat PIN required, please update the Venstar.SIMPL 'PIN' value of any thermostat using a PIN");
            }

            if (httpStatusCode != HttpStatusCode.OK || string.IsNullOrEmpty(body))
            {
                return null;
            }

            // Parse throws on a body that is not a JSON object; GetSettings catches and reports
            // it.
            return JObject.Parse(body);
        }

        /// <summary>
        /// Returns true only when "/settings" was fetched and applied. The first call also reads
        /// api_ver, type, model and firmware from the root path. If that fails, it returns false
        /// and the next call tries the root again. Any exception is passed to onException and gives
        /// false.
        /// </summary>
        internal bool GetSettings()
        {
            onConsole?.Invoke("SOLNOTEC VenstarThermostat " + Name + " GetSettings()");

            try
            {
                lock (_lock)
                {
                    JObject json;

                    // The root path is read again on later polls only if api_ver came back as zero
                    // or could not be parsed.
                    if (ApiVersion == 0)
                    {
                        json = GetWebRequest(string.Empty);
                        if (json == null || json["api_ver"] == null)
                        {
                            return false;
                        }

                        SetApiVersion((int)ReadNumber(json, "api_ver", 0));
                        SetType(ReadString(json, "type", Type));
                        // Replaces the constructor's placeholder model; "v5.1" is used when the
                        // thermostat reports none.
                        Model = ReadString(json, "model", "v5.1");
                        FirmwareVersion = ReadString(json, "firmware", string.Empty);
                    }

                    JObject settings = GetWebRequest("/settings");
                    if (settings == null)
                    {
                        return false;
                    }

                    if (!_capabilitiesLoaded)
                    {
                        HandleCapabilities(settings);
                    }

                    HandleStatus(settings);

                    return true;
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTEC VenstarThermostat " + Name + " GetSettings()", ex);
            }

            return false;
        }

        /// <summary>
        /// Returns true only when the reply is JSON containing a "success" key. A reply without it
        /// reports its "error" text, or "unknown", through the owner's onError. An empty reply is
        /// logged to the console only.
        /// </summary>
        private bool PostWebRequest(string path, string data)
        {
            onConsole?.Invoke("SOLNOTEC VenstarThermostat " + Name + " PostWebRequest(" + path + ", " + data + ")");

            try
            {
                lock (_lock)
                {
                    var client = _http;
                    if (client == null)
                    {
                        return false;
                    }

                    string body = client.postString(AddPin(path), data, null, "application/x-www-form-urlencoded");

                    if (string.IsNullOrEmpty(body))
                    {
                        onConsole?.Invoke("SOLNOTEC VenstarThermostat " + Name + " PostWebRequest(" + path + ") - no response");

                        return false;
                    }

                    var result = JObject.Parse(body);

                    if (result["success"] != null)
                    {
                        return true;
                    }

                    _owner.onError?.Invoke(Name + " set error " + ReadString(result, "error", "unknown") + ", " + data + ")");
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTEC VenstarThermostat " + Name + " PostWebRequest(" + path, ex);
            }

            return false;
        }

        /// <summary>
        /// The owner is notified whether or not the post succeeded.
        /// </summary>
        private void PostControl(string data)
        {
            PostWebRequest("/control", data);
            _owner.dThermostat(this);
        }

        // Reads a value that may come back as a number or as a numeric string.
        private static double ReadNumber(JObject json, string key, double fallback)
        {
            // A JSON null or a missing key gives the fallback, and so does text that is not
            // numeric. Example: 72 and "72.5" both parse.
            var token = json[key];
            if (token == null || token.Type == JTokenType.Null)
            {
                return fallback;
            }

            double value;
            if (!double.TryParse(token.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return fallback;
            }

            return value;
        }

        private static string ReadString(JObject json, string key, string fallback)
        {
            var token = json[key];
            if (token != null && token.Type != JTokenType.Null)
            {
                return token.ToString();
            }

            return fallback;
        }

        /// <summary>
        /// Example: 72 becomes "72.00" and 22.456 becomes "22.46". The invariant culture keeps a
        /// decimal point whatever the system locale is.
        /// </summary>
        private static string FormatTemp(double value)
        {
            return Math.Round(value, 2).ToString("0.00", CultureInfo.InvariantCulture);
        }

        // A maximum heat setpoint below 40 can only be Celsius; without it the units setting decides.
        private static bool IsCelsius(JObject json)
        {
            // NaN as fallback tells a missing key apart from a real value. Example: a maximum of
            // 32 means Celsius and 90 means Fahrenheit. A zero or missing maximum falls back to
            // "tempunits", where 1 means Celsius.
            double heatMax = ReadNumber(json, "heattempmax", double.NaN);
            if (!double.IsNaN(heatMax) && heatMax > 0)
            {
                return heatMax < 40;
            }

            return ReadNumber(json, "tempunits", 0) == 1;
        }

        /// <summary>converts a thermostat API temperature (<c>apiCelsius</c> unit) to the
        /// UI temperature scale (<c>isCentigrade</c>)</summary>
        internal double ApiToDisplay(double value)
        {
            // Fahrenheit to Celsius rounds to the nearest half degree, and Celsius to Fahrenheit
            // rounds to a whole degree. Example: 72 °F gives 22.22, doubled 44.44, rounded 44, so
            // 22.0. Going the other way, 22.5 °C gives 72.5, which rounds away from zero to 73.
            if (apiCelsius == isCentigrade)
            {
                return value;
            }

            return isCentigrade
                ? Math.Round((value - 32.0) * 5 / 9 * 2, MidpointRounding.AwayFromZero) / 2
                : Math.Round(value * 9 / 5 + 32.0, MidpointRounding.AwayFromZero);
        }

        /// <summary>converts a UI temperature (<c>isCentigrade</c>) to the thermostat API
        /// scale (<c>apiCelsius</c>)</summary>
        internal double DisplayToApi(double value)
        {
            // This mirrors ApiToDisplay with the direction decided by the API unit. Example: a UI
            // value of 72 °F sent to a Celsius thermostat becomes 22.0.
            if (apiCelsius == isCentigrade)
            {
                return value;
            }

            return apiCelsius
                ? Math.Round((value - 32.0) * 5 / 9 * 2, MidpointRounding.AwayFromZero) / 2
                : Math.Round(value * 9 / 5 + 32.0, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// The unit found here also sets the UI scale at first load. "availablemodes" value 1 gives
        /// Heat and Cool, 2 gives Heat only, and 3 gives Cool only. Any other value, including a
        /// missing key, adds Auto as well. Off is always offered.
        /// </summary>
        private void HandleCapabilities(JObject json)
        {
            onConsole?.Invoke("SOLNOTEC VenstarThermostat " + Name + " HandleSettings");

            SetApiCelsius(IsCelsius(json));
            isCentigrade = apiCelsius;

            // A humidity reading of zero is treated as having no humidity sensor.
            hasHumidity = ReadNumber(json, "hum", 0) > 0;

            modes.Add("Off", "0");

            switch ((int)ReadNumber(json, "availablemodes", 0))
            {
                case 1:
                    modes.Add("Heat", "1");
                    modes.Add("Cool", "2");
                    break;
                case 2:
                    modes.Add("Heat", "1");
                    break;
                case 3:
                    modes.Add("Cool", "2");
                    break;
                default:
                    modes.Add("Heat", "1");
                    modes.Add("Cool", "2");
                    modes.Add("Auto", "3");
                    break;
            }

            fanModes.Add("Auto", "0");
            fanModes.Add("On", "1");

            smartModes.Add(cSchedule, "schedule");
            smartModes.Add(cHold, "hold");

            // Away is offered only on a residential unit whose settings include an "away" key.
            if (isResidential && json["away"] != null)
            {
                smartModes.Add(cAway, "away");
            }

            _capabilitiesLoaded = true;
        }

        /// <summary>
        /// Reverse lookup from a value to its label. Example: "1" in fanModes gives "On". An
        /// unknown value such as "2" matches nothing, so the default pair's null key falls back to
        /// the raw value.
        /// </summary>
        private static string LabelForValue(Dictionary<string, string> items, string value)
        {
            return items.FirstOrDefault(item => item.Value == value).Key ?? value;
        }

        /// <summary>
        /// Any value outside 0 to 3 comes back as its number, for example "5".
        /// </summary>
        internal static string ModeName(int mode)
        {
            switch (mode)
            {
                case 0:
                    return "Off";
                case 1:
                    return "Heat";
                case 2:
                    return "Cool";
                case 3:
                    return "Auto";
                default:
                    return mode.ToString();
            }
        }

        /// <summary>
        /// Runs on every successful poll. Ranges fall back to 2–37 when the API is Celsius and
        /// 35–99 when it is Fahrenheit. The step is 0.5 on a Celsius UI and 1 otherwise. The auto
        /// range is the union of the heat and cool ranges.
        /// </summary>
        private void HandleStatus(JObject json)
        {
            onConsole?.Invoke("SOLNOTEC VenstarThermostat " + Name + " HandleStatus");

            var name = ReadString(json, "name", string.Empty);
            if (name != string.Empty)
            {
                Name = name;
            }

            // The API unit is checked again on every poll, but isCentigrade is set only in
            // HandleCapabilities. A unit change on the device therefore changes the conversion
            // direction, not the UI scale.
            SetApiCelsius(IsCelsius(json));

            double step = isCentigrade ? 0.5 : 1d;

            heat.min = ApiToDisplay(ReadNumber(json, "heattempmin", apiCelsius ? 2 : 35));
            heat.max = ApiToDisplay(ReadNumber(json, "heattempmax", apiCelsius ? 37 : 99));
            heat.step = step;

            cool.min = ApiToDisplay(ReadNumber(json, "cooltempmin", apiCelsius ? 2 : 35));
            cool.max = ApiToDisplay(ReadNumber(json, "cooltempmax", apiCelsius ? 37 : 99));
            cool.step = step;

            auto.min = Math.Min(heat.min, cool.min);
            auto.max = Math.Max(heat.max, cool.max);
            auto.step = step;

            // For mode, setpoints, delta, fan and state, a missing key keeps the last value,
            // because each read uses the current value as its fallback.
            SetApiMode((int)ReadNumber(json, "mode", apiMode));
            acMode = apiMode.ToString();
            isOn = apiMode != 0;
            currentMode = ModeName(apiMode);

            hasCurrentTemp = json["spacetemp"] != null;
            if (hasCurrentTemp)
            {
                // Unlike setpoints, the room temperature is not snapped to half degrees; it is
                // rounded to one decimal. Example: 71 °F on a Celsius UI gives 21.67, shown as
                // 21.7.
                currentTemp = Math.Round(apiCelsius == isCentigrade
                    ? ReadNumber(json, "spacetemp", 0)
                    : isCentigrade
                        ? (ReadNumber(json, "spacetemp", 32) - 32) * 5 / 9
                        : ReadNumber(json, "spacetemp", 0) * 9 / 5 + 32, 1);
            }

            if (hasHumidity)
            {
                humidity = ReadNumber(json, "hum", humidity);
            }

            SetHeatApi(ReadNumber(json, "heattemp", heatApi));
            SetCoolApi(ReadNumber(json, "cooltemp", coolApi));
            SetDelta(ReadNumber(json, "setpointdelta", delta));

            heat.value = ApiToDisplay(heatApi);
            cool.value = ApiToDisplay(coolApi);

            // In cool mode the auto value follows cool. In auto mode it is the midpoint; for
            // example, heat 68 and cool 74 give 71. Every other mode uses heat.
            switch (apiMode)
            {
                case 2:
                    auto.value = cool.value;
                    break;
                case 3:
                    auto.value = ApiToDisplay((heatApi + coolApi) / 2);
                    break;
                default:
                    auto.value = heat.value;
                    break;
            }

            SetApiFan((int)ReadNumber(json, "fan", apiFan));
            currentFanMode = LabelForValue(fanModes, apiFan.ToString());

            SetState((int)ReadNumber(json, "state", state));
            // These three flags read as false when missing, rather than keeping their previous
            // value.
            SetFanRunning(ReadNumber(json, "fanstate", 0) == 1);
            SetSchedule(ReadNumber(json, "schedule", 0) == 1);
            SetAway(ReadNumber(json, "away", 0) == 1);

            // Away takes precedence over schedule; when neither is set the mode counts as Hold.
            currentSmart = away ? cAway : schedule ? cSchedule : cHold;
        }

        /// <summary>
        /// The label is looked up in modes, and an unknown or null label is ignored. The current
        /// setpoints are sent with the new mode. Entering auto raises cool to keep the gap; for
        /// example, heat 70, cool 71 and delta 2 send cool 72.
        /// </summary>
        public override void sendModeCommand(string mode)
        {
            onConsole?.Invoke("SOLNOTEC VenstarThermostat " + Name + " SetAPIMode - " + mode);

            string apiValue;
            if (!modes.TryGetValue(mode ?? string.Empty, out apiValue))
            {
                return;
            }

            var heat = heatApi;
            var cool = coolApi;

            if (apiValue == "3" && cool < heat + delta)
            {
                cool = heat + delta;
            }

            PostControl("mode=" + apiValue + "&heattemp=" + FormatTemp(heat) + "&cooltemp=" + FormatTemp(cool));
        }

        /// <summary>
        /// Example: the label "On" posts "fan=1"; labels not in fanModes are ignored.
        /// </summary>
        public override void sendFanCommand(string command)
        {
            onConsole?.Invoke("SOLNOTEC VenstarThermostat " + Name + " SetAPIFan - " + command);

            string apiValue;
            if (!fanModes.TryGetValue(command ?? string.Empty, out apiValue))
            {
                return;
            }

            PostControl("fan=" + apiValue);
        }

        /// <summary>
        /// Commands not in smartModes are ignored, so Away works only where HandleCapabilities
        /// offered it. Away and schedule are never turned on together: enabling one first turns the
        /// other off, and Hold turns both off. Each post is separate, so a failed first post does
        /// not stop the second.
        /// </summary>
        public override void sendSmartCommand(string command)
        {
            onConsole?.Invoke("SOLNOTEC VenstarThermostat " + Name + " SetAPISmart - " + command);

            if (!smartModes.ContainsKey(command ?? string.Empty))
            {
                return;
            }

            switch (command)
            {
                case cAway:
                    if (schedule)
                    {
                        PostWebRequest("/settings", "schedule=0");
                    }

                    PostWebRequest("/settings", "away=1");
                    break;

                case cSchedule:
                    if (away)
                    {
                        PostWebRequest("/settings", "away=0");
                    }

                    PostWebRequest("/settings", "schedule=1");
                    break;

                default:
                    if (away)
                    {
                        PostWebRequest("/settings", "away=0");
                    }

                    PostWebRequest("/settings", "schedule=0");
                    break;
            }

            _owner.dThermostat(this);
        }

        /// <summary>
        /// Both values must already be in the thermostat's API unit.
        /// </summary>
        private void SetTemp(double heat, double cool)
        {
            onConsole?.Invoke(string.Format("SOLNOTEC VenstarThermostat {0} SetTemp({1}, {2}) in 1/2 C", Name, heat, cool));

            PostControl("heattemp=" + FormatTemp(heat) + "&cooltemp=" + FormatTemp(cool));
        }

        /// <summary>
        /// Only in auto mode is cool pushed up to keep the gap. Example: a Fahrenheit API with cool
        /// 71, delta 2 and a new heat of 70 sends cool 72. In other modes cool is left as read.
        /// </summary>
        public override void setHeatTemp(double temp)
        {
            onConsole?.Invoke(string.Format("SOLNOTEC VenstarThermostat {0} SetHeatTemp({1})", Name, temp));

            var heat = DisplayToApi(temp);
            var cool = coolApi;

            if (apiMode == 3 && cool < heat + delta)
            {
                cool = heat + delta;
            }

            SetTemp(heat, cool);
        }

        /// <summary>
        /// In auto mode heat is lowered to keep the gap. Example: heat 70, delta 2 and a new cool
        /// of 71 send heat 69.
        /// </summary>
        public override void setCoolTemp(double temp)
        {
            onConsole?.Invoke(string.Format("SOLNOTEC VenstarThermostat {0} SetCoolTemp({1})", Name, temp));

            var cool = DisplayToApi(temp);
            var heat = heatApi;

            if (apiMode == 3 && heat > cool - delta)
            {
                heat = cool - delta;
            }

            SetTemp(heat, cool);
        }

        /// <summary>Auto mode moves both setpoints; cool mode sets cool, any other mode sets heat.</summary>
        public override void setAutoTemp(double temp)
        {
            onConsole?.Invoke(string.Format("SOLNOTEC VenstarThermostat {0} SetAutoTemp({1}) in 1/2 C, mode - {2}", Name, temp, apiMode));

            switch (apiMode)
            {
                case 2:
                    setCoolTemp(temp);
                    break;

                case 3:
                    // Keeps the current spread, but never less than delta. Example: heat 68 and
                    // cool 74 give a half of 3, so 72 sends 69 and 75. With a spread of 1 and
                    // delta 2, the half is 1.
                    var half = Math.Max(coolApi - heatApi, delta) / 2;
                    var api = DisplayToApi(temp);

                    SetTemp(api - half, api + half);
                    break;

                default:
                    setHeatTemp(temp);
                    break;
            }
        }

        /// <summary>
        /// No poll happens here; it only asks the owner to handle this thermostat.
        /// </summary>
        public override void sync()
        {
            onConsole?.Invoke("SOLNOTEC VenstarThermostat " + Name + " Sync()");

            _owner.dThermostat(this);
        }
    }
}
