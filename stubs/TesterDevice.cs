// Stand-in for the tester's measurement hardware and its native driver: it reads the unit description and the measured values from files in a folder (SIGMA_DEVICE), keeps the settings pushed into it, raises the device events from its own thread, and carries the bytes between the two units over a loopback TCP link (SIGMA_LINK).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Dalrovo.Hardware
{
	public class TesterDevice
	{
		public static TesterDevice Current;

		readonly BlockingCollection<string> mEvents = new BlockingCollection<string>();
		readonly Dictionary<string, object> mSettings = new Dictionary<string, object>();
		volatile bool mRunning = true;
		volatile bool mTestRunning;
		volatile bool mStartedByFarEnd;
		readonly Thread mEventThread;
		Stream mLink;
		TcpListener mListener;

		public readonly string Folder;
		public Dictionary<string, string> LastMeasurement = new Dictionary<string, string>();
		const int TickMilliseconds = 1000;
		const int MeasurementMilliseconds = 500;
		public bool ToneOn, TalksetOn, AutoTestOnConnection, PolarityCheck;
		public string Led = string.Empty;

		public event Action<string> EventRaised;
		public event Action<byte[]> FrameReceived;

		public TesterDevice(string folder)
		{
			Folder = folder;
			Current = this;
			mEventThread = new Thread(eventThread) { IsBackground = true };
			mEventThread.Start();
		}

		public static string SettingFolder
		{
			get { return Environment.GetEnvironmentVariable("SIGMA_DEVICE") ?? "device"; }
		}

		public static TesterDevice FromSetting()
		{
			return new TesterDevice(SettingFolder);
		}

		public Dictionary<string, string> Read(string file)
		{
			return Read(Folder, file);
		}

		public static Dictionary<string, string> Read(string folder, string file)
		{
			var d = new Dictionary<string, string>();
			foreach (var line in File.ReadAllLines(Path.Combine(folder, file)))
			{
				var i = line.IndexOf('=');
				if (i > 0)
				{
					d[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
				}
			}
			return d;
		}

		public Dictionary<string, string> Unit
		{
			get { return Read("unit"); }
		}

		public void Measure(string file)
		{
			if (File.Exists(Path.Combine(Folder, file)))
			{
				LastMeasurement = Read(file);
				mTestRunning = true;
				new Thread(() =>
				{
					Thread.Sleep(MeasurementMilliseconds);
					Raise("TEST_COMPLETE");
				}) { IsBackground = true }.Start();
			}
		}

		public void Autotest(string file)
		{
			if (!mStartedByFarEnd)
			{
				Send(new byte[0]);
			}
			mStartedByFarEnd = false;
			Measure(file);
		}

		public void StopTest()
		{
			mTestRunning = false;
		}

		public void Calibrate()
		{
			Raise(Read("calibration")["outcome"]);
		}

		public void Raise(string name)
		{
			mEvents.Add(name);
		}

		public object GetSettings(string name)
		{
			lock (mSettings)
			{
				object o;
				mSettings.TryGetValue(name, out o);
				return o;
			}
		}

		public void SetSettings(string name, object o)
		{
			lock (mSettings)
			{
				mSettings[name] = o;
			}
		}

		void eventThread()
		{
			string name;
			while (mRunning)
			{
				if (!mEvents.TryTake(out name, TickMilliseconds))
				{
					name = "TIMER_TICK";
				}
				else if (name == "TEST_COMPLETE" && !mTestRunning)
				{
					continue;
				}
				else if (name == "TEST_COMPLETE")
				{
					mStartedByFarEnd = false;
				}
				else if (name == "AUTOTEST_CANCELLED")
				{
					mTestRunning = false;
				}
				var h = EventRaised;
				if (h != null && mRunning)
				{
					h(name);
				}
			}
		}

		public void Stop()
		{
			mRunning = false;
			mTestRunning = false;
			if (mListener != null)
			{
				mListener.Stop();
			}
			if (mLink != null)
			{
				mLink.Close();
			}
			if (Thread.CurrentThread != mEventThread)
			{
				mEventThread.Join(2000);
			}
		}

		public void ReadStandardInput()
		{
			new Thread(() =>
			{
				string l;
				while ((l = Console.In.ReadLine()) != null)
				{
					if (l.Trim().Length > 0)
					{
						Raise(l.Trim());
					}
				}
			}) { IsBackground = true }.Start();
		}

		public void ConnectLink(bool listen)
		{
			var s = (Environment.GetEnvironmentVariable("SIGMA_LINK") ?? "127.0.0.1:47110").Split(':');
			var ep = new IPEndPoint(IPAddress.Parse(s[0]), int.Parse(s[1]));
			new Thread(() =>
			{
				try
				{
					TcpClient c = null;
					if (listen)
					{
						mListener = new TcpListener(ep);
						mListener.Start();
						c = mListener.AcceptTcpClient();
						mListener.Stop();
					}
					while (c == null && mRunning)
					{
						try
						{
							c = new TcpClient();
							c.Connect(ep);
						}
						catch (SocketException)
						{
							c = null;
							Thread.Sleep(300);
						}
					}
					mLink = c.GetStream();
					Raise("FAR_END_CONNECTED");
					if (AutoTestOnConnection)
					{
						Raise("AUTOTEST_STARTED");
					}
					var r = new BinaryReader(mLink);
					while (mRunning)
					{
						var f = r.ReadBytes(r.ReadInt32());
						var h = FrameReceived;
						if (f.Length == 0)
						{
							mStartedByFarEnd = true;
							Raise("AUTOTEST_STARTED");
						}
						else if (h != null)
						{
							h(f);
						}
					}
				}
				catch (Exception)
				{
				}
			}) { IsBackground = true }.Start();
		}

		public bool Send(byte[] frame)
		{
			var l = mLink;
			if (l == null)
			{
				return false;
			}
			lock (mSettings)
			{
				try
				{
					var w = new BinaryWriter(l);
					w.Write(frame.Length);
					w.Write(frame);
					w.Flush();
					return true;
				}
				catch (IOException)
				{
					mLink = null;
					return false;
				}
			}
		}
	}
}
