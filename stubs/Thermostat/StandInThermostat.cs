// Stand-in for a thermostat, a device this project does not have. One instance serves one unit
// on a loopback address and port: its local HTTP/JSON API (GET /, GET /settings, POST /control,
// POST /settings, a PIN as ?pin=) and, when it has a MAC, SSDP answers on UDP port 1900 of its
// address. Its state changes as a unit's would, and values it cannot take are refused.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Web;

namespace Thermostat
{
	public class StandInThermostat : IDisposable
	{
		public const string cSearchTarget = "venstar:thermostat:ecp";
		public Action<string> onConsole;
		public string name { get; set; }
		public int mode { get; set; } = 0;
		public int fan { get; set; } = 0;
		/// <summary>
		/// Room temperature and humidity change only when a caller sets them. Heating or cooling
		/// never moves them, unlike on a real unit.
		/// </summary>
		public double spacetemp { get; set; }
		public double heattemp { get; set; }
		public double cooltemp { get; set; }
		public int hum { get; set; } = 45;
		public int schedule { get; set; } = 1;
		public int away { get; set; } = 0;
		readonly string mAddress;
		readonly int mPort;
		readonly string mPin;
		readonly string mMac;
		readonly bool mCelsius;
		readonly int mApiVersion;
		readonly double mMin, mHeatMax, mCoolMax, mDelta;
		readonly HttpListener mListener = new HttpListener();
		readonly UdpClient mSsdp;
		public StandInThermostat(string address, int port, string name, string pin = "", string mac = "", bool celsius = false, int apiVersion = 7)
		{
			(mAddress, mPort, this.name, mPin, mMac, mCelsius, mApiVersion) = (address, port, name, pin ?? "", mac ?? "", celsius, apiVersion);
			(mMin, mHeatMax, mCoolMax, mDelta) = celsius ? (2d, 32d, 37d, 1d) : (35d, 90d, 99d, 2d);
			(spacetemp, heattemp, cooltemp) = celsius ? (21.5, 20d, 24d) : (71d, 68d, 74d);
			mListener.Prefixes.Add($"http://{address}:{port}/");
			mListener.Start();
			new Thread(xServe) { IsBackground = true }.Start();
			if (mMac != "")
			{
				mSsdp = new UdpClient(new IPEndPoint(IPAddress.Parse(address), 1900));
				new Thread(xAnswer) { IsBackground = true }.Start();
			}
		}
		// Operating state as a unit reports it: 0 idle, 1 heating, 2 cooling
		int xState()
		{
			return (mode == 1 || mode == 3) && spacetemp < heattemp ? 1 : (mode == 2 || mode == 3) && spacetemp > cooltemp ? 2 : 0;
		}
		Dictionary<string, object> xSettings()
		{
			return new Dictionary<string, object>
			{
				["name"] = name, ["tempunits"] = mCelsius ? 1 : 0, ["availablemodes"] = 0,
				["heattempmin"] = mMin, ["heattempmax"] = mHeatMax, ["cooltempmin"] = mMin, ["cooltempmax"] = mCoolMax,
				["setpointdelta"] = mDelta, ["mode"] = mode, ["spacetemp"] = spacetemp, ["hum"] = hum,
				["heattemp"] = heattemp, ["cooltemp"] = cooltemp, ["fan"] = fan, ["fanstate"] = fan == 1 || xState() != 0 ? 1 : 0,
				["state"] = xState(), ["schedule"] = schedule, ["away"] = away,
			};
		}
		// Applies a control request whole, or answers why not and changes nothing
		string xControl(NameValueCollection form)
		{
			double Read(string key, double now) => form[key] == null ? now : double.Parse(form[key], System.Globalization.CultureInfo.InvariantCulture);
			var (Mode, Fan, Heat, Cool) = ((int)Read("mode", mode), (int)Read("fan", fan), Read("heattemp", heattemp), Read("cooltemp", cooltemp));
			if (Mode < 0 || Mode > 3 || Fan < 0 || Fan > 1)
				return "invalid mode or fan";
			if (Heat < mMin || Heat > mHeatMax || Cool < mMin || Cool > mCoolMax)
				return "setpoint out of range";
			if (Mode == 3 && Cool < Heat + mDelta)
				return "cool setpoint must be at least setpointdelta above heat";
			(mode, fan, heattemp, cooltemp) = (Mode, Fan, Heat, Cool);
			return null;
		}
		string xSettings(NameValueCollection form)
		{
			var (Away, Schedule) = (form["away"] ?? away.ToString(), form["schedule"] ?? schedule.ToString());
			if ((Away != "0" && Away != "1") || (Schedule != "0" && Schedule != "1"))
				return "invalid away or schedule";
			(away, schedule) = (int.Parse(Away), int.Parse(Schedule));
			return null;
		}
		void xServe()
		{
			while (mListener.IsListening)
			{
				HttpListenerContext Context;
				try { Context = mListener.GetContext(); } catch (Exception) { return; }
				var Request = Context.Request;
				object Reply;
				lock (this)
				{
					if (mPin != "" && Request.QueryString["pin"] != mPin)
					{
						Context.Response.StatusCode = 401;
						Reply = new Dictionary<string, object> { ["error"] = "pin required" };
					}
					else if (Request.HttpMethod == "GET" && Request.Url.AbsolutePath == "/")
						Reply = new Dictionary<string, object> { ["api_ver"] = mApiVersion, ["type"] = "residential", ["model"] = "COLORTOUCH", ["firmware"] = "5.10" };
					else if (Request.HttpMethod == "GET" && Request.Url.AbsolutePath == "/settings")
						Reply = xSettings();
					else if (Request.HttpMethod == "POST" && (Request.Url.AbsolutePath == "/control" || Request.Url.AbsolutePath == "/settings"))
					{
						var Body = new System.IO.StreamReader(Request.InputStream).ReadToEnd();
						var Form = HttpUtility.ParseQueryString(Body);
						string Error;
						try { Error = Request.Url.AbsolutePath == "/control" ? xControl(Form) : xSettings(Form); }
						catch (FormatException) { Error = "invalid value"; }
						Reply = Error == null ? new Dictionary<string, object> { ["success"] = true } : new Dictionary<string, object> { ["error"] = Error };
						onConsole?.Invoke($"{name}: POST {Request.Url.AbsolutePath} {Body} -> {Error ?? "success"}");
					}
					else
					{
						Context.Response.StatusCode = 404;
						Reply = new Dictionary<string, object> { ["error"] = "not found" };
					}
				}
				var Bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(Reply));
				Context.Response.ContentType = "application/json";
				Context.Response.OutputStream.Write(Bytes, 0, Bytes.Length);
				Context.Response.Close();
			}
		}
		void xAnswer()
		{
			while (true)
			{
				var From = new IPEndPoint(IPAddress.Any, 0);
				string Search;
				try { Search = Encoding.ASCII.GetString(mSsdp.Receive(ref From)); } catch (Exception) { return; }
				if (!Search.StartsWith("M-SEARCH") || Search.IndexOf("ST: " + cSearchTarget, StringComparison.OrdinalIgnoreCase) < 0)
					continue;
				var Answer = Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nCACHE-CONTROL: max-age=300\r\nST: {cSearchTarget}\r\nUSN: {mMac}::{cSearchTarget}\r\nLOCATION: http://{mAddress}:{mPort}/\r\n\r\n");
				mSsdp.Send(Answer, Answer.Length, From);
			}
		}
		public void Dispose()
		{
			mListener.Close();
			mSsdp?.Dispose();
		}
	}
}
