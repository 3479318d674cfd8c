/*
 * Defines the serializable settings objects and their factory defaults. ConsolidatedSettings
 * bundles the copper, fiber and MPO test settings with the common autotest info.
 * PushMessageController sends a whole ConsolidatedSettings, plus label, project and two system
 * settings, to the far end inside DataForRemoteOnly, so any field added here travels with that
 * message. Defaults come only from field initializers, so an instance not loaded from stored data
 * carries these values.
 */
using System;

namespace Sigma.Model.Data
{
	[Serializable]
	public class ConsolidatedSettings
	{
		public TestSettingsDataCu TestSettingsCu = new TestSettingsDataCu();
		public TestSettingsDataFx TestSettingsFx = new TestSettingsDataFx();
		public TestSettingsDataMPO TestSettingsMPO = new TestSettingsDataMPO();
		/// <summary>
		/// PushSettingsToRemote overwrites CableLabel in this block with the current label before
		/// sending.
		/// </summary>
		public AutoTestInfoCommonManaged AutoTestInfoManaged = AutoTestInfoCommonManaged.GetEmptyContainer();
	}

	[Serializable]
	public class TestSettingsDataCu
	{
		public bool StartAutoTestOnConnect;
		public bool SingleEndedTestEnabled;
		public bool MarginalPassFailEnabled = true;
		public bool ThreeDbRuleEnabled = true;
		public bool LocatorEnabled = true;
		public bool ACWiremapEnabled;
		public bool SavePhaseDataEnabled;
		public bool WiremapEnabled = true;
		public bool DirectAttachEnabled;
		public CrossOverE Crossover;
		public CableDbData cableDbData = CableDbData.GetContainer();
		public ConnectorDbData connectorDbData = ConnectorDbData.GetContainer();
		/// <summary>
		/// A limit that isn't user-defined, given by its limit name and standard strings.
		/// </summary>
		public LimitDbData limitDbData = new LimitDbData("TIA Cat 6 Channel", "TIA-568.2-D", false);
		public string CablePairingType = "T568B";
	}

	[Serializable]
	public class TestSettingsDataFx
	{
		public FiberCable fiber_cable = new FiberCable();
		public TestMethod testMethod;
		public RxMethod rxConfig;
		public int fiberTestParameters;
		public int calibMethod = 1;
		public FiberLimitData fiber_limit_data = new FiberLimitData();
		public int length_limit = 2000;
		public bool IsLinkValidation;
		public LinkValidation link_validation = new LinkValidation();
		public DateTime setRefDate;
		public string inspection_profile = "IEC 61300-3-35";
		public FiberLimitSaved fiberLimitSaved = new FiberLimitSaved();
	}

	[Serializable]
	public class FiberCable
	{
		public float RefractiveIndex = 1.4965f;
		public string Name = "OM3 50/125";
		public string Manufacturer = "Generic";
		public FiberCableType CableType;
		public FiberCableGradeType PerformanceGrade = FiberCableGradeType.OM3;
	}

	[Serializable]
	public class FiberLimitData
	{
		public int NumSplices;
		public float LossPerSplice = 0.3f;
		public int NumConnectors = 2;
		public float LossPerConnector = 0.75f;
		/// <summary>
		/// Decimal, unlike the float per-splice and per-connector losses above.
		/// </summary>
		public decimal Loss1 = 3.0m;
		public decimal Loss2 = 1.5m;
		public string Name = "TIA-568.3-D Multimode";
	}

	[Serializable]
	public class LinkValidation
	{
		public float loss_wavelength1 = 2.0f;
		public float loss_wavelength2 = 2.0f;
	}

	[Serializable]
	public class FiberLimitSaved
	{
		/// <summary>
		/// All three arrays start empty rather than null.
		/// </summary>
		public int[] fiber_network_limit_idx = new int[0];
		public string[] fiber_network_limit = new string[0];
		public bool[] lstIsLimitActive = new bool[0];
	}

	[Serializable]
	public class TestSettingsDataMPO
	{
		public MpoLossLimit loss_limit = new MpoLossLimit();
		public bool IsPolarityChecked = true;
		public MpoCable cable = new MpoCable();
		public MpoConnector connector = new MpoConnector();
		public string connection_method = "Method B";
	}

	[Serializable]
	public class MpoLossLimit
	{
		public float Loss = 1.5f;
		public int channelUnderTest = 12;
		public string Name = "MPO 1.5 dB";
	}

	[Serializable]
	public class MpoCable
	{
		public string Name = "MPO-12 OM4 trunk";
		public string Manufacturer = "Generic";
		public MPOCableType CableType;
		public FiberCableGradeType PerformanceGrade = FiberCableGradeType.OM4;
	}

	[Serializable]
	public class MpoConnector
	{
		public string Name = "MPO-12";
		public string Manufacturer = "Generic";
	}

	[Serializable]
	public class LimitDbData
	{
		public string LimitName;
		public string LimitStd;
		public bool IsUserDefined;

		/// <summary>
		/// Leaves both names null and IsUserDefined false.
		/// </summary>
		public LimitDbData()
		{
		}

		public LimitDbData(string limitName, string limitStd, bool isUserDefined)
		{
			LimitName = limitName;
			LimitStd = limitStd;
			IsUserDefined = isUserDefined;
		}
	}

	[Serializable]
	public class CableDbData
	{
		public string Name = "Cat 6 U/UTP";
		public string Manufacturer = "Generic";
		public CableConnectorType CableType;
		public TestLimitGrade PerformanceGrade;
		public byte impedance = 100;
		public int NVP = 69;
		public string PairComb = "12364578";

		public static CableDbData GetContainer()
		{
			return new CableDbData();
		}
	}

	[Serializable]
	public class ConnectorDbData
	{
		public string Name = "RJ45";
		public string Manufacturer = "Generic";
		public TestLimitGrade PerformanceGrade;
		public string ConnectorType = "RJ45";

		public static ConnectorDbData GetContainer()
		{
			return new ConnectorDbData();
		}
	}

	[Serializable]
	public class ProjectSettingsData
	{
		public string SiteData = "Site1";
		public string Operator = "Operator";
	}

	[Serializable]
	public class SystemSettingsData
	{
		public LengthUnit LengthMetricUnit;
		/// <summary>
		/// Copied to the far end with pushed settings, and used there as a .NET custom date-time
		/// format string.
		/// </summary>
		public string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
		public bool SoundEnabled = true;
		/// <summary>
		/// DeviceOps.SetSleepAndAutoPowerOff writes both minute values to the device; SoundEnabled
		/// is read by AudioController.SetAudioSettings.
		/// </summary>
		public int SleepMinutes = 10;
		public int AutoPowerOffMinutes = 30;
	}

	[Serializable]
	public class CableHierarchy
	{
		public string[] Levels = new string[0];
	}
}
