/*
 * Wraps the tester device for the model. DalrovoFacade picks one measurement implementation from
 * the boot-up unit type and also keeps a copper one for wiremap work. Each ABaseDalrovoCommon
 * subclass names the measurement the device runs and turns the device's last measurement strings
 * into a result object, parsing numbers with the invariant culture. Device events arrive as names
 * and are turned into DalrovoEventId values for observers. ProbeWrapper, UnitInfo and DeviceOps
 * read unit properties or drive single device settings, going back to the device on each call.
 */
using System;
using System.Globalization;
using System.Linq;
using Dalrovo.Hardware;
using Sigma.Model.Copperware;
using Sigma.Model.Data;
using Sigma.Model.FiberWare;
using Sigma.Model.ObserverPattern;
using Sigma.Model.Settings;
using Sigma.Model.Unmanaged;

namespace Sigma.Model.Driver
{
	public class DalrovoFacade
	{
		private TesterDevice mDevice;
		private ABaseDalrovoCommon mCommon;
		/// <summary>
		/// Created up front, so Copperware exists even when Common is a fiber or MPO
		/// implementation.
		/// </summary>
		private CopperWareCu mCopperware = new CopperWareCu();

		public DalrovoFacade(TesterDevice device, UnitInfoOnBootUp unitType)
		{
			mDevice = device;
			mCopperware.Device = device;
			ProbeWrapper = new ProbeWrapper(device);
			switch (unitType)
			{
			case UnitInfoOnBootUp.Fiber:
				Common = new FiberWareFx();
				break;
			case UnitInfoOnBootUp.MPO:
				Common = new FiberWareMPO();
				break;
			default:
				Common = mCopperware;
				break;
			}
		}

		public ABaseDalrovoCommon Common
		{
			get { return mCommon; }
			set
			{
				// Binds the device before storing, so an implementation assigned later works
				// against the same device.
				value.Device = mDevice;
				mCommon = value;
			}
		}

		public CopperWareCu Copperware
		{
			get { return mCopperware; }
		}

		public ProbeWrapper ProbeWrapper { get; private set; }

		/// <summary>
		/// Each call adds another handler, so attaching one observer twice delivers each event
		/// twice. Names that don't parse to a DalrovoEventId are dropped; numeric strings do parse,
		/// as Enum.TryParse accepts them.
		/// </summary>
		public void Attach(IObserverEvent o)
		{
			mDevice.EventRaised += name =>
			{
				DalrovoEventId id;
				if (Enum.TryParse(name, out id))
				{
					o.Update(id);
				}
			};
		}
	}

	public abstract class ABaseDalrovoCommon
	{
		public TesterDevice Device;

		protected abstract string protMeasurementFile();

		public abstract object GetUnmanagedFullTestResults();

		/// <summary>
		/// A missing key yields NaN rather than throwing, while a present but malformed value
		/// throws FormatException. For example, "1.25" parses to 1.25 under any current culture.
		/// </summary>
		protected float protValue(string key)
		{
			string v;
			return Device.LastMeasurement.TryGetValue(key, out v) ? float.Parse(v, CultureInfo.InvariantCulture) : float.NaN;
		}

		public DeviceState DeviceState
		{
			get
			{
				var s = Device.GetSettings("DeviceState");
				// An unset setting reads as NoneSelected; otherwise the stored object is unboxed
				// as DeviceState.
				return (s == null) ? DeviceState.NoneSelected : (DeviceState)s;
			}
			set { Device.SetSettings("DeviceState", value); }
		}

		public DualDeviceInfoManaged GetManagedDualDeviceInfo()
		{
			var u = Device.Unit;
			var d = DualDeviceInfoManaged.GetContainer();
			// Battery is parsed as an integer and farend by FarEndDeviceState member name; a
			// malformed value throws.
			d.NearDeviceInfo.powerStatus = int.Parse(u["battery"]);
			d.NearDeviceInfo.probeInfo.probeType = u["probe"];
			d.farEndDeviceState = (FarEndDeviceState)Enum.Parse(typeof(FarEndDeviceState), u["farend"]);
			return d;
		}

		public SynelorError PerformTest(AutoTestType t)
		{
			// The measurement name comes from the subclass: copper, fiber or mpo.
			Device.Autotest(protMeasurementFile());
			return SynelorError.NoProblemoSennor;
		}

		public void PerformCalibration(CalDirection d)
		{
			Device.Calibrate();
		}

		public void StopAutotest()
		{
			Device.StopTest();
		}

		public void SetTalksetState(bool on)
		{
			Device.TalksetOn = on;
		}

		public void TurnOnTouchButtonLed(WireXpertLedEnum led)
		{
			Device.Led = led.ToString();
		}

		public void ToggleAutoTestOnConnection(bool on)
		{
			Device.AutoTestOnConnection = on;
		}

		public void StopEventThread()
		{
			Device.Stop();
		}

		public void ExitTest()
		{
			Device.StopTest();
		}
	}

	public class ProbeWrapper
	{
		private TesterDevice mDevice;

		public ProbeWrapper(TesterDevice device)
		{
			mDevice = device;
		}

		private string prvProbe
		{
			get { return mDevice.Unit["probe"]; }
		}

		public bool IsFiberProbe()
		{
			// MM and SM both count as fiber and only SM counts as single mode; the comparisons are
			// case-sensitive.
			return prvProbe == "MM" || prvProbe == "SM";
		}

		public bool IsFiberSMProbe()
		{
			return prvProbe == "SM";
		}

		public bool IsMPOProbe()
		{
			return prvProbe == "MPO";
		}
	}

	public static class ProbeWrapperFactory
	{
		public static ProbeWrapper GetDefaultWrapperFactory()
		{
			return new ProbeWrapper(TesterDevice.Current);
		}
	}

	public class UnitInfo
	{
		private TesterDevice mDevice;

		public UnitInfo(TesterDevice device)
		{
			mDevice = device;
		}

		public UnitInfoOnBootUp UnitTypeOnBootUp
		{
			// Enum.Parse here is case-sensitive and throws if the type text names no member.
			get { return (UnitInfoOnBootUp)Enum.Parse(typeof(UnitInfoOnBootUp), mDevice.Unit["type"]); }
		}

		public bool IsLocal()
		{
			return bool.Parse(mDevice.Unit["local"]);
		}
	}

	public class DeviceOps
	{
		private TesterDevice mDevice;
		private SettingsStore<SystemSettingsData> mSystemSettings;

		public DeviceOps(TesterDevice device, SettingsStore<SystemSettingsData> systemSettings)
		{
			mDevice = device;
			mSystemSettings = systemSettings;
		}

		public void SetToneEnableStatus(bool enabled)
		{
			mDevice.ToneOn = enabled;
		}

		public WavelengthType getWavelengthType()
		{
			string w;
			// Only an exact "850" selects 850 nm; a missing key or any other value gives 1300 nm.
			return (mDevice.Unit.TryGetValue("wavelength", out w) && w == "850") ? WavelengthType.e850nm : WavelengthType.e1300nm;
		}

		public InspectionProbeTestResult getInspectionProbeTestResult()
		{
			var d = mDevice.Read("inspection");
			return new InspectionProbeTestResult { PassCount = int.Parse(d["pass"]), FailCount = int.Parse(d["fail"]) };
		}

		public void polarityCheck(bool isPolarityChecked)
		{
			mDevice.PolarityCheck = isPolarityChecked;
		}

		public void performMPOFiberMap()
		{
			mDevice.Calibrate();
		}

		public void SetSleepAndAutoPowerOff()
		{
			var s = mSystemSettings.FetchData();
			mDevice.SetSettings("SleepMinutes", s.SleepMinutes);
			mDevice.SetSettings("AutoPowerOffMinutes", s.AutoPowerOffMinutes);
		}
	}
}

namespace Sigma.Model.Copperware
{
	using Sigma.Model.Driver;

	public class CopperWareCu : ABaseDalrovoCommon
	{
		protected override string protMeasurementFile()
		{
			return "copper";
		}

		public void ToolsWiremap()
		{
			Device.Measure("wiremap");
		}

		public override object GetUnmanagedFullTestResults()
		{
			var r = new CopperTestResultFull
			{
				LengthM = protValue("length"),
				InsertionLoss = protValue("insertion_loss"),
				Next = protValue("next"),
				ReturnLoss = protValue("return_loss"),
				DualDeviceInfo = GetManagedDualDeviceInfo()
			};
			// Far-end pins arrive as a comma list and are copied into FarEndPins from index 1. For
			// "1,2,3,6,4,5,7,8", slots 1 to 8 get those numbers; index 0 is never written and
			// entries past the eighth are ignored.
			var pins = Device.LastMeasurement["farpins"].Split(',').Select(p => int.Parse(p.Trim())).ToArray();
			Array.Copy(pins, 0, r.FarEndPins, 1, Math.Min(8, pins.Length));
			return r;
		}
	}
}

namespace Sigma.Model.FiberWare
{
	using Sigma.Model.Driver;

	public class FiberWareFx : ABaseDalrovoCommon
	{
		protected override string protMeasurementFile()
		{
			return "fiber";
		}

		public override object GetUnmanagedFullTestResults()
		{
			return new FiberTier1TestResult
			{
				LengthM = protValue("length"),
				Loss1 = protValue("loss1"),
				Loss2 = protValue("loss2"),
				SingleMode = Device.Unit["probe"] == "SM"
			};
		}
	}

	public class FiberWareMPO : ABaseDalrovoCommon
	{
		protected override string protMeasurementFile()
		{
			return "mpo";
		}

		public override object GetUnmanagedFullTestResults()
		{
			return new MpoTestResultUnmanaged
			{
				ChannelLoss = Device.LastMeasurement["loss"].Split(',').Select(v => float.Parse(v.Trim(), CultureInfo.InvariantCulture)).ToArray()
			};
		}
	}
}
