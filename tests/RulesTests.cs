/*
 * Calls the grading and labeling rules directly, with no form. Copper results are built by hand
 * and converted to managed summaries. Fiber and MPO settings are written through
 * UnmanagedDataMarshaller before conversion. The label counter and post-autotest validation are
 * called as static helpers.
 */
using System.Linq;
using Dalrovo.Hardware;
using Sigma.Model.Data;
using Sigma.Model.Labeling;
using Sigma.Model.Mediator;
using Sigma.Model.Settings;
using Sigma.Model.Unmanaged;
using Sigma.Model.Utilities;
using Xunit;

namespace Sigma.Tests
{
	public class RulesTests
	{
		/// <summary>
		/// Carries the limit and cable data of a new TestSettingsDataCu, so each copper case is
		/// graded against those default limits.
		/// </summary>
		private static AutoTestInfoCommonManaged prvCopperInfo()
		{
			var s = new TestSettingsDataCu();
			return new AutoTestInfoCommonManaged { limitDbData = s.limitDbData, cableDbData = s.cableDbData };
		}

		/// <summary>
		/// Pins fill FarEndPins from index 1, so slot n holds the far end of wire n. With no pins
		/// the wiremap is 1 to 8 straight; 2,1,3..8 crosses wires 1 and 2.
		/// </summary>
		private static CopperTestResultFull prvCopper(float il, float next, float rl, params int[] pins)
		{
			var raw = new CopperTestResultFull { LengthM = 42f, InsertionLoss = il, Next = next, ReturnLoss = rl };
			(pins.Length == 0 ? Enumerable.Range(1, 8).ToArray() : pins).CopyTo(raw.FarEndPins, 1);
			return raw;
		}

		[Fact]
		public void CopperPassesOnlyWhenEveryValueAndTheWiremapPass()
		{
			var ok = SigmaTestResultUtilityCopper.UnmanagedTestResultToManagedTestResults(prvCopper(12f, 40f, 16f), prvCopperInfo()).SummaryResults;
			Assert.Equal(ResultType.Pass, ok.ResultOverAll);
			var next = SigmaTestResultUtilityCopper.UnmanagedTestResultToManagedTestResults(prvCopper(12f, 33.0f, 16f), prvCopperInfo()).SummaryResults;
			Assert.Equal(ResultType.Fail, next.ResultOverAll);
			// At 33.0 dB the margin is -0.1 dB, so the default NEXT limit lies 0.1 dB from this
			// reading, on the failing side.
			Assert.Equal(-0.1f, next.Values.Single(v => v.Name == "NEXT (dB)").Margin, 3);
			var wiremap = SigmaTestResultUtilityCopper.UnmanagedTestResultToManagedTestResults(prvCopper(12f, 40f, 16f, 2, 1, 3, 4, 5, 6, 7, 8), prvCopperInfo()).SummaryResults;
			Assert.Equal(ResultType.Fail, wiremap.WiremapResult);
			Assert.Equal(ResultType.Fail, wiremap.ResultOverAll);
		}

		[Fact]
		public void ThreeDbRuleIgnoresReturnLossOnShortLowLossLinksWhenEnabled()
		{
			new TesterDevice(System.IO.Path.GetTempPath());
			var settings = new UnmanagedDataMarshaller<CopperTestSettings>(true, UnmanageDataMarshallerTypeE.CopperTestSettingsMarshalling);
			// The rule is turned on in the unmanaged copper settings. The conversion alone still
			// fails on 5 dB return loss; only UpdateCopperRulesFromAutoTest applies the rule.
			settings.GetStructure().testOption.b3dbRuleEnabled = 1;
			settings.Dispose();
			var r = SigmaTestResult.GetEmptyContainerCu();
			r.cuTestResultFullManaged = SigmaTestResultUtilityCopper.UnmanagedTestResultToManagedTestResults(prvCopper(2.5f, 40f, 5f), prvCopperInfo());
			Assert.Equal(ResultType.Fail, r.cuTestResultFullManaged.SummaryResults.ResultOverAll);
			SigmaTestResultUtilityCopper.UpdateCopperRulesFromAutoTest(r);
			Assert.True(r.cuTestResultFullManaged.SummaryResults.Rules.ThreeDbRuleApplied);
			Assert.Equal(ResultType.Pass, r.cuTestResultFullManaged.SummaryResults.ResultOverAll);
			// Return loss is ignored at 2.5 dB insertion loss but not at 3.5 dB, where the result
			// stays Fail.
			r.cuTestResultFullManaged = SigmaTestResultUtilityCopper.UnmanagedTestResultToManagedTestResults(prvCopper(3.5f, 40f, 5f), prvCopperInfo());
			SigmaTestResultUtilityCopper.UpdateCopperRulesFromAutoTest(r);
			Assert.Equal(ResultType.Fail, r.cuTestResultFullManaged.SummaryResults.ResultOverAll);
		}

		[Fact]
		public void FiberBudgetCountsLengthConnectorsAndSplices()
		{
			new TesterDevice(System.IO.Path.GetTempPath());
			var m = new UnmanagedDataMarshaller<FiberTestSettings>(true, UnmanageDataMarshallerTypeE.FiberTestSettings);
			var fs = m.GetStructure();
			fs.fiberLimit.lossPerKmLimitLambda1MM = 300;
			fs.fiberLimit.lossPerKmLimitLambda2MM = 150;
			fs.connectorSpliceData.nConnectors = 2;
			fs.connectorSpliceData.lossPerConnector = 75;
			fs.connectorSpliceData.nSplices = 1;
			fs.connectorSpliceData.lossPerSplice = 30;
			m.Dispose();
			// Puts consolidated settings with two saved networks in a fresh SIGMA_DATA folder for
			// the conversion to read. The detail results come back as Fail then Pass.
			var data = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sigma-data-" + System.Guid.NewGuid())).FullName;
			System.Environment.SetEnvironmentVariable("SIGMA_DATA", data);
			var cse = new ConsolidatedSettings();
			cse.TestSettingsFx.fiberLimitSaved = new FiberLimitSaved { fiber_network_limit = new[] { "10GBASE-SR", "1000BASE-SX" }, fiber_network_limit_idx = new[] { 0, 1 } };
			new SettingsStore<ConsolidatedSettings>(data).PushDataToMemoryAndFile(cse);
			var r = SigmaTestResultUtilityFiber.UnmanagedTestResultToManagedTestResults(new FiberTier1TestResult { LengthM = 500, Loss1 = 3.29f, Loss2 = 2.6f }, true);
			var values = r.fiber_test_result_summary.Values;
			// Reading the settings in hundredths of a dB over 0.5 km gives these limits. The first
			// wavelength is 3.00 x 0.5 + 2 x 0.75 + 0.30 = 3.3 dB and the second is 1.50 x 0.5 +
			// 1.5 + 0.3 = 2.55 dB. So 3.29 passes and 2.6 fails.
			Assert.Equal(3.3f, values[0].Limit, 3);
			Assert.Equal(2.55f, values[1].Limit, 3);
			Assert.Equal(new[] { ResultType.Pass, ResultType.Fail }, values.Select(v => v.Result).ToArray());
			Assert.Equal(ResultType.Fail, r.fiber_test_result_summary.overallResult);
			Assert.Equal(new[] { ResultType.Fail, ResultType.Pass }, r.fiber_test_result_Detail.Results.Select(n => n.result).ToArray());
		}

		[Fact]
		public void MpoChecksEachChannelUnderTestAgainstTheLossLimit()
		{
			new TesterDevice(System.IO.Path.GetTempPath());
			var m = new UnmanagedDataMarshaller<MpoTestSettingsUnmanaged>(true, UnmanageDataMarshallerTypeE.MpoTestSettingsUnmanaged);
			var ms = m.GetStructure();
			ms.LossLimit = 1.0f;
			// Only two channels are graded: the third reading of 5 dB is dropped. A loss equal to
			// the 1.0 dB limit passes, while 1.01 dB fails.
			ms.ChannelsUnderTest = 2;
			m.Dispose();
			var pass = SigmaTestResultUtilityMPO.UnmanagedTestResultToManagedTestResults(new MpoTestResultUnmanaged { ChannelLoss = new[] { 0.9f, 1.0f, 5f } });
			Assert.Equal(ResultType.Pass, pass.overallResult);
			Assert.Equal(2, pass.Channels.Count);
			var fail = SigmaTestResultUtilityMPO.UnmanagedTestResultToManagedTestResults(new MpoTestResultUnmanaged { ChannelLoss = new[] { 0.9f, 1.01f } });
			Assert.Equal(ResultType.Fail, fail.overallResult);
		}

		[Theory]
		[InlineData("A001", "A002")]
		[InlineData("P-099", "P-100")]
		[InlineData("B9", "B10")]
		[InlineData("LINK", "LINK1")]
		public void MemoryLabelAdvances(string label, string next)
		{
			// The trailing number is incremented with its zero padding kept, and it widens when it
			// overflows (B9 to B10). A label with no digits gets 1 appended.
			Assert.Equal(next, LabelManagerController.NextLabel(label));
		}

		[Fact]
		public void ValidationSendsAWiremapFaultToTheWiremapPageAndTheRestToTheSummary()
		{
			var r = SigmaTestResult.GetEmptyContainerCu();
			r.cuTestResultFullManaged.SummaryResults.WiremapResult = ResultType.Fail;
			// A copper wiremap fault goes to the wiremap page rather than the summary. A failed
			// fiber result still goes to the summary with Fail overall.
			var m = LabelingValidationFactory.GetLabelingValidation(TestType.NE).GetValidationAfterAutotest(r);
			Assert.True(m.subMindCopperData.shouldgoToWiremapPage);
			Assert.False(m.shouldgoToSummaryResult);
			var f = SigmaTestResult.GetEmptyContainerFx();
			f.fxTestResultFullManaged.fiber_test_result_summary.overallResult = ResultType.Fail;
			m = LabelingValidationFactory.GetLabelingValidation(TestType.FX).GetValidationAfterAutotest(f);
			Assert.Equal(ResultType.Fail, m.overallResult);
			Assert.True(m.shouldgoToSummaryResult);
		}
	}
}
