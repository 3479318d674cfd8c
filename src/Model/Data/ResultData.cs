/*
 * Holds the serializable result containers for each test type. SigmaTestResult groups them under
 * one common info block with one slot per technology. The factory methods fill only the slot for
 * their own technology and leave the others null, so readers must check which slot is set.
 * MeasuredValue grades one reading against a limit when it is created, and Overall folds a list of
 * graded values into a single pass or fail.
 */
using System;
using System.Collections.Generic;
using Sigma.Model.Rules;
using Sigma.Model.Unmanaged;

namespace Sigma.Model.Data
{
	[Serializable]
	public class SigmaTestResult
	{
		public AutoTestInfoCommonManaged autotestInfoCommonManaged = AutoTestInfoCommonManaged.GetEmptyContainer();
		public TestResultsFullManaged cuTestResultFullManaged;
		public FiberTestResultManaged fxTestResultFullManaged;
		public InspectionProbeTestResultManaged ipTestResultFullManaged;
		public MPOTestResultManaged mpoTestResultFullManaged;

		/// <summary>
		/// Only the copper slot is set; autotestInfoCommonManaged is still created by its field
		/// initializer.
		/// </summary>
		public static SigmaTestResult GetEmptyContainerCu()
		{
			return new SigmaTestResult { cuTestResultFullManaged = new TestResultsFullManaged() };
		}

		public static SigmaTestResult GetEmptyContainerFx()
		{
			return new SigmaTestResult { fxTestResultFullManaged = new FiberTestResultManaged() };
		}
	}

	public class AutotestStatusData
	{
		public bool ResultSaved;
		public bool TimedOut;

		public static AutotestStatusData GetContainer()
		{
			return new AutotestStatusData();
		}
	}

	[Serializable]
	public class AutoTestInfoCommonManaged
	{
		public TestType testType;
		public string CableLabel = string.Empty;
		public CableHierarchy cableHierarchy = new CableHierarchy();
		public string siteData;
		public string chOperator;
		public LimitDbData limitDbData;
		public CableDbData cableDbData;
		public ConnectorDbData connectorDbData;
		public string chLicenseName;
		public string chRecertified;
		public string cablePairing;
		public DualDeviceInfoManaged dualDeviceInfoManaged;

		public static AutoTestInfoCommonManaged GetEmptyContainer()
		{
			return new AutoTestInfoCommonManaged();
		}
	}

	[Serializable]
	public class DualDeviceInfoManaged
	{
		public NearDeviceInfo NearDeviceInfo = new NearDeviceInfo();
		public FarEndDeviceState farEndDeviceState;

		public static DualDeviceInfoManaged GetContainer()
		{
			return new DualDeviceInfoManaged();
		}
	}

	[Serializable]
	public class NearDeviceInfo
	{
		public int powerStatus;
		public ProbeInfo probeInfo = new ProbeInfo();
	}

	[Serializable]
	public class ProbeInfo
	{
		public string probeType = string.Empty;
	}

	[Serializable]
	public class MeasuredValue
	{
		public string Name;
		public float Value;
		public float Limit;
		public bool IsMaximum;
		public ResultType Result;

		/// <summary>
		/// Positive means inside the limit. A maximum limit of 3.0 with value 2.4 gives margin 0.6;
		/// a minimum limit of 10 with value 8 gives -2.
		/// </summary>
		public float Margin
		{
			get { return IsMaximum ? Limit - Value : Value - Limit; }
		}

		public static MeasuredValue Check(string name, float value, float limit, bool isMaximum)
		{
			var m = new MeasuredValue { Name = name, Value = value, Limit = limit, IsMaximum = isMaximum };
			// A zero margin passes. A NaN value gives a NaN margin, which fails the comparison and
			// so grades as Fail.
			m.Result = (m.Margin >= 0) ? ResultType.Pass : ResultType.Fail;
			return m;
		}

		/// <summary>
		/// Stops at the first value that isn't Pass; an empty sequence yields Pass.
		/// </summary>
		public static ResultType Overall(IEnumerable<MeasuredValue> values)
		{
			foreach (var v in values)
			{
				if (v.Result != ResultType.Pass)
				{
					return ResultType.Fail;
				}
			}
			return ResultType.Pass;
		}
	}

	[Serializable]
	public class TestResultsFullManaged
	{
		public DualDeviceInfoManaged Dual_Device_Info;
		public CuSummaryResults SummaryResults = new CuSummaryResults();
		public CuUpdatedLimits UpdatedLimits = new CuUpdatedLimits();
	}

	[Serializable]
	public class CuSummaryResults
	{
		public ResultType ResultOverAll;
		public ResultType WiremapResult;
		public int copperResultParameters;
		/// <summary>
		/// Nine elements, all zero until filled.
		/// </summary>
		public int[] FarEndPins = new int[9];
		public List<MeasuredValue> Values = new List<MeasuredValue>();
		public TestRules Rules = new TestRules();
	}

	[Serializable]
	public class CuUpdatedLimits
	{
		public TestLimitGrade LimitGrade;
		public string LimitName;
	}

	[Serializable]
	public class FiberTestResultManaged
	{
		public FiberTestResultSummary fiber_test_result_summary = new FiberTestResultSummary();
		public FiberTestResultConfigurationManaged fiber_test_result_configuration = new FiberTestResultConfigurationManaged();
		public FiberTestResultDetail fiber_test_result_Detail = new FiberTestResultDetail();
	}

	[Serializable]
	public class FiberTestResultSummary
	{
		public ResultType overallResult;
		public int fiberTestParameters;
		public byte enableNetworkActive;
		public List<MeasuredValue> Values = new List<MeasuredValue>();
	}

	[Serializable]
	public class FiberTestResultConfigurationManaged
	{
		public FiberLimit updatedFiberLimit = new FiberLimit();
		public string calibMethod;
		public TestMethod testMethod;
		public RxMethod rxConfig;
		public string setRefDate;
		public int splice;
		public int connectors;
		public short connectorLoss;
		public short spliceLoss;
		public int wavelength1;
		public int wavelength2;
	}

	[Serializable]
	public class FiberTestResultDetail
	{
		public List<FiberNetworkResultsManaged> Results = new List<FiberNetworkResultsManaged>();
	}

	[Serializable]
	public class FiberNetworkResultsManaged
	{
		public int limitIdx;
		public string limit_name;
		public ResultType result;
	}

	[Serializable]
	public class InspectionProbeTestResultManaged
	{
		public ResultType overallResult;
		public int PassCount;
		public int FailCount;
	}

	[Serializable]
	public class MPOTestResultManaged
	{
		public ResultType overallResult;
		/// <summary>
		/// Null by default, unlike the other nested fields here;
		/// MPOTestSettingsManaged.GetEmptyContainer supplies an empty one.
		/// </summary>
		public MPOTestSettingsManaged mpo_test_settings;
		public List<MeasuredValue> Channels = new List<MeasuredValue>();
	}

	[Serializable]
	public class MPOTestSettingsManaged
	{
		public int ChannelsUnderTest;
		public float LossLimit;
		public string ConnectionMethod;

		public static MPOTestSettingsManaged GetEmptyContainer()
		{
			return new MPOTestSettingsManaged();
		}
	}
}
