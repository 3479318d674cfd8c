/*
 * Turns raw tester results into managed results for copper, fiber, MPO and inspection-probe tests,
 * checking each measurement against a limit and deriving an overall result. Copper limits come
 * from the limits-file entry named in the autotest info. Fiber budgets are computed from the
 * device's fiber settings, and each saved network is checked against its file entry. MPO applies
 * one loss limit to every channel. UpdateCopperRulesFromAutoTest revisits a copper result later,
 * applies the 3 dB rule to return loss and recomputes the overall result.
 */
using System;
using Sigma.Model.Data;
using Sigma.Model.Rules;
using Sigma.Model.Settings;
using Sigma.Model.Unmanaged;
using Xport.APIs.PostProcessingModule;

namespace Sigma.Model.Utilities
{
	public static class SigmaTestResultUtilityCopper
	{
		public const string InsertionLoss = "Insertion Loss (dB)", ReturnLoss = "Return Loss (dB)";

		public static TestResultsFullManaged UnmanagedTestResultToManagedTestResults(CopperTestResultFull raw, AutoTestInfoCommonManaged info)
		{
			var r = new TestResultsFullManaged();
			var s = r.SummaryResults;
			var limit = LimitFile.Find("Copper", info.limitDbData.LimitName);
			r.Dual_Device_Info = raw.DualDeviceInfo;
			r.UpdatedLimits.LimitName = info.limitDbData.LimitName;
			r.UpdatedLimits.LimitGrade = info.cableDbData.PerformanceGrade;
			Array.Copy(raw.FarEndPins, s.FarEndPins, s.FarEndPins.Length);
			// Wiremap passes only for a straight-through pin map.
			s.WiremapResult = CopperPostProcessing.IsStraightThrough(raw.FarEndPins) ? ResultType.Pass : ResultType.Fail;
			// Starts with only the wiremap bit. Length adds 2 and transmission adds 4, so a result
			// with all three groups measured carries 7.
			s.copperResultParameters = CopperUtilities.WiremapParameter;
			if (!float.IsNaN(raw.LengthM))
			{
				s.copperResultParameters |= CopperUtilities.LengthParameter;
				s.Values.Add(MeasuredValue.Check("Length (m)", raw.LengthM, LimitFile.Value(limit, "MaxLength"), true));
			}
			// A measured insertion loss stands for the whole transmission group, so NEXT and
			// return loss are added together with it.
			if (!float.IsNaN(raw.InsertionLoss))
			{
				s.copperResultParameters |= CopperUtilities.TransmissionParameters;
				s.Values.Add(MeasuredValue.Check(InsertionLoss, raw.InsertionLoss, LimitFile.Value(limit, "InsertionLoss"), true));
				s.Values.Add(MeasuredValue.Check("NEXT (dB)", raw.Next, LimitFile.Value(limit, "Next"), false));
				s.Values.Add(MeasuredValue.Check(ReturnLoss, raw.ReturnLoss, LimitFile.Value(limit, "ReturnLoss"), false));
			}
			prvSetOverall(s);
			return r;
		}

		public static void UpdateCopperRulesFromAutoTest(SigmaTestResult r)
		{
			var s = r.cuTestResultFullManaged.SummaryResults;
			var settings = new UnmanagedDataMarshaller<CopperTestSettings>(false, UnmanageDataMarshallerTypeE.CopperTestSettingsMarshalling).GetStructure();
			// Values are found by display name, so these constants must match the names used
			// during conversion.
			var il = s.Values.Find(v => v.Name == InsertionLoss);
			var rl = s.Values.Find(v => v.Name == ReturnLoss);
			// Applies only when the device setting is on and insertion loss is under 3 dB: 2.4 dB
			// applies it, 3.0 dB does not, and a result without insertion loss never does.
			s.Rules.ThreeDbRuleApplied = settings.testOption.b3dbRuleEnabled == 1 && il != null && il.Value < 3f;
			if (s.Rules.ThreeDbRuleApplied)
			{
				// Return loss then counts as a pass whatever its own check gave, and the overall
				// result is recomputed below.
				rl.Result = ResultType.Pass;
			}
			prvSetOverall(s);
		}

		private static void prvSetOverall(CuSummaryResults s)
		{
			// A failed wiremap fails the whole test regardless of the measured values.
			s.ResultOverAll = (s.WiremapResult == ResultType.Pass) ? MeasuredValue.Overall(s.Values) : ResultType.Fail;
		}
	}

	public static class SigmaTestResultUtilityFiber
	{
		public static FiberTestResultManaged UnmanagedTestResultToManagedTestResults(FiberTier1TestResult raw, bool isLocal)
		{
			// The settings are only read here; with write-back off, nothing is pushed to the
			// device.
			var fs = new UnmanagedDataMarshaller<FiberTestSettings>(false, UnmanageDataMarshallerTypeE.FiberTestSettings).GetStructure();
			var fl = fs.fiberLimit;
			var cs = fs.connectorSpliceData;
			var r = new FiberTestResultManaged();
			var s = r.fiber_test_result_summary;
			s.fiberTestParameters = fs.fiberTestParameters;
			r.fiber_test_result_configuration.updatedFiberLimit = fl;
			float km = raw.LengthM / 1000f;
			// Connector and splice losses are in hundredths of a dB. For example, 2 connectors at
			// 75 and 1 splice at 30 give (150 + 30) / 100 = 1.8 dB.
			float fixedLoss = (cs.nConnectors * cs.lossPerConnector + cs.nSplices * cs.lossPerSplice) / 100f;
			float budget1, budget2;
			// Link validation uses the fixed budget for the fiber mode as it stands, without
			// length or connector losses.
			if (fl.linkValidationActive == 1)
			{
				budget1 = (raw.SingleMode ? fl.linkValidationLimitLambda1SM : fl.linkValidationLimitLambda1MM) / 100f;
				budget2 = (raw.SingleMode ? fl.linkValidationLimitLambda2SM : fl.linkValidationLimitLambda2MM) / 100f;
			}
			else
			{
				// The budget is loss per km times length plus the fixed loss. For example, 35
				// (0.35 dB/km) over 2000 m with 1.8 dB fixed gives 0.35 × 2 + 1.8 = 2.5 dB.
				budget1 = (raw.SingleMode ? fl.lossPerKmLimitLambda1SM : fl.lossPerKmLimitLambda1MM) / 100f * km + fixedLoss;
				budget2 = (raw.SingleMode ? fl.lossPerKmLimitLambda2SM : fl.lossPerKmLimitLambda2MM) / 100f * km + fixedLoss;
			}
			// Length is checked only when a positive length limit is set.
			if (fl.lengthLimit > 0)
			{
				s.Values.Add(MeasuredValue.Check("Length (m)", raw.LengthM, fl.lengthLimit, true));
			}
			s.Values.Add(MeasuredValue.Check("Loss wavelength 1 (dB)", raw.Loss1, budget1, true));
			s.Values.Add(MeasuredValue.Check("Loss wavelength 2 (dB)", raw.Loss2, budget2, true));
			s.overallResult = MeasuredValue.Overall(s.Values);
			// The network list comes from the settings file in the data folder, not from the
			// device.
			var saved = new SettingsStore<ConsolidatedSettings>(SettingsFolder.Path).FetchData().TestSettingsFx.fiberLimitSaved;
			for (int q = 0; q < saved.fiber_network_limit.Length; q++)
			{
				var n = LimitFile.Find("Network", saved.fiber_network_limit[q]);
				// A network passes only when both losses and the length are at or under its
				// limits.
				var pass = raw.Loss1 <= LimitFile.Value(n, "Loss1") && raw.Loss2 <= LimitFile.Value(n, "Loss2") && raw.LengthM <= LimitFile.Value(n, "MaxLength");
				r.fiber_test_result_Detail.Results.Add(new FiberNetworkResultsManaged { limitIdx = saved.fiber_network_limit_idx[q], limit_name = saved.fiber_network_limit[q], result = pass ? ResultType.Pass : ResultType.Fail });
			}
			return r;
		}
	}

	public static class SigmaTestResultUtilityMPO
	{
		public static MPOTestResultManaged UnmanagedTestResultToManagedTestResults(MpoTestResultUnmanaged raw)
		{
			var ms = new UnmanagedDataMarshaller<MpoTestSettingsUnmanaged>(false, UnmanageDataMarshallerTypeE.MpoTestSettingsUnmanaged).GetStructure();
			var r = new MPOTestResultManaged();
			// Checks only as many channels as both the setting and the raw data provide; 12
			// configured and 8 measured gives 8 checks.
			for (int i = 0; i < Math.Min(ms.ChannelsUnderTest, raw.ChannelLoss.Length); i++)
			{
				r.Channels.Add(MeasuredValue.Check("Channel " + (i + 1) + " (dB)", raw.ChannelLoss[i], ms.LossLimit, true));
			}
			r.overallResult = MeasuredValue.Overall(r.Channels);
			return r;
		}
	}

	public static class SigmaTestResultsUtilityIP
	{
		public static InspectionProbeTestResultManaged UnmanagedTestResultToManagedTestResults(InspectionProbeTestResult raw)
		{
			// Passes exactly when no inspection failed; the pass count plays no part.
			return new InspectionProbeTestResultManaged
			{
				PassCount = raw.PassCount,
				FailCount = raw.FailCount,
				overallResult = (raw.FailCount == 0) ? ResultType.Pass : ResultType.Fail
			};
		}
	}
}
