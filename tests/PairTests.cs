/*
 * Pairs a local and a remote TestUnit over the loopback link and checks what crosses it. Settings,
 * clock, label and limits are pushed from local to remote. Results saved at the remote are stored
 * in the local database, a duplicate label brings up a question, and an empty message is dropped.
 * The remote's device events go through RemoteEvents rather than the default event controller.
 */
using System;
using System.Linq;
using Sigma.Controller;
using Sigma.Model.Data;
using Sigma.Model.Labeling;
using Sigma.Model.ObserverPattern;
using Sigma.Model.ViewMind;
using Xunit;

namespace Sigma.Tests
{
	public class PairTests
	{
		/// <summary>
		/// Passes each device event straight to the given controller. The lock on the instance
		/// stops two Update calls on one observer from running the controller at the same time.
		/// </summary>
		private class RemoteEvents : IObserverEvent
		{
			private AbstractGenericActionController mController;

			public RemoteEvents(AbstractGenericActionController c)
			{
				mController = c;
			}

			public void Update(DalrovoEventId id)
			{
				lock (this)
				{
					mController.ControllerOps_ActOnEvent(id);
				}
			}
		}

		/// <summary>
		/// Builds a non-local unit with one simulated file given as a name and content. TestUnit
		/// advances the link port only for local units, so a remote made after a local uses that
		/// local's port.
		/// </summary>
		private static TestUnit prvRemote(string type = "Copper", string probe = "None", string file = "copper", string values = AutotestTests.GoodCopper)
		{
			return new TestUnit(type, false, probe, c => new RemoteEvents(c), file, values);
		}

		/// <summary>
		/// Clicks Autotest at one end only, then waits until both ends show the summary with Save
		/// enabled.
		/// </summary>
		private static void prvAutotestBothEnds(TestUnit start, TestUnit other)
		{
			start.Click("Autotest");
			start.WaitFor(() => new[] { start, other }.All(u => u.State == UIStates.TouchLens_Summary && u.Form.Controls.Find("Save", true)[0].Enabled));
		}

		[Fact]
		public void RemoteTakesTheSettingsClockAndLabelThatTheLocalPushes()
		{
			using (var local = new TestUnit("Copper", files: new[] { "copper", AutotestTests.GoodCopper }))
			{
				// Feet and a clock three days ahead are set before the remote exists, so they must
				// arrive when it joins. The 2.9 to 3.1 day range absorbs the waiting time.
				var s = local.Facade.ManagedSystemSetting.FetchData();
				s.LengthMetricUnit = LengthUnit.Feet;
				local.Facade.ManagedSystemSetting.PushDataToMemoryAndFile(s);
				local.Facade.SigmaDateTime.SetSystemUtcTime(DateTime.UtcNow.AddDays(3));
				using (var remote = prvRemote())
				{
					remote.WaitFor(() => remote.Facade.ManagedSystemSetting.FetchData().LengthMetricUnit == LengthUnit.Feet);
					Assert.InRange((remote.Facade.SigmaDateTime.UtcNow - DateTime.UtcNow).TotalDays, 2.9, 3.1);
					Assert.Equal("A001", remote.Facade.ManagedTestSetting.FetchData().AutoTestInfoManaged.CableLabel);
				}
			}
		}

		[Fact]
		public void ResultSavedAtTheRemoteIsSavedByTheLocalUnderItsLabel()
		{
			using (var local = new TestUnit("Copper", files: new[] { "copper", AutotestTests.GoodCopper }))
			using (var remote = prvRemote())
			{
				local.WaitFor(() => remote.Facade.ManagedTestSetting.FetchData().AutoTestInfoManaged.CableLabel == "A001");
				prvAutotestBothEnds(remote, local);
				remote.Click("Save");
				// The save is complete once the remote's Save is disabled and it holds view data
				// sent back from the local, which mirrors the local overview.
				remote.WaitFor(() => !remote.Form.Controls.Find("Save", true)[0].Enabled && remote.Facade.RemoteViewDataTransferController.LastRemoteViewData != null);
				Assert.Equal(new[] { "A001  Copper  Pass" }, local.Facade.Db.GetOverview());
				Assert.Equal(new[] { "A001  Copper  Pass" }, remote.Facade.RemoteViewDataTransferController.LastRemoteViewData.dataViewFieldsOverview);
				Assert.True(remote.Controller.AutoTestOps.AutoTestOpsStatus.ResultSaved);
				remote.WaitFor(() => new[] { local, remote }.All(u => u.Text("NextLabel") == "Next label: A002"));
				prvAutotestBothEnds(remote, local);
				remote.Settle();
				remote.Click("Save");
				// Two rows show that the second save used the advanced label A002 instead of
				// replacing A001.
				remote.WaitFor(() => local.Facade.Db.GetOverview().Length == 2);
				Assert.Equal("A002  Copper  Pass", local.Facade.Db.GetOverview()[1]);
			}
		}

		[Fact]
		public void LabelThatExistsAtTheLocalBringsTheDuplicateQuestionAndYesSavesIt()
		{
			using (var local = new TestUnit("Copper", files: new[] { "copper", AutotestTests.GoodCopper }))
			using (var remote = prvRemote())
			{
				local.WaitFor(() => remote.Facade.ManagedTestSetting.FetchData().AutoTestInfoManaged.CableLabel == "A001");
				prvAutotestBothEnds(local, remote);
				local.Click("Save");
				local.Facade.StateMachineController.SetCurrentState(UIStates.UISTATE_AUTOTESTREADY);
				remote.Facade.StateMachineController.SetCurrentState(UIStates.UISTATE_AUTOTESTREADY);
				remote.WaitFor(() => remote.Facade.ManagedTestSetting.FetchData().AutoTestInfoManaged.CableLabel == "A002");
				var cse = remote.Facade.ManagedTestSetting.FetchData();
				cse.AutoTestInfoManaged.CableLabel = "A001";
				// NEXT of 30.0 dB fails, so the replaced row reads Fail.
				local.Write("copper", AutotestTests.GoodCopper.Replace("next=41.2", "next=30.0"));
				prvAutotestBothEnds(local, remote);
				remote.Settle();
				remote.Click("Save");
				// Every message box is recorded in the most recently built unit, so both lists are
				// searched. The default Answer of Yes accepts the replace, which leaves a single
				// A001 row.
				remote.WaitFor(() => local.Messages.Concat(remote.Messages).Contains("Label A001 already exists at the other end. Replace it?") && local.Controller.AutoTestOps.AutoTestOpsStatus.ResultSaved);
				Assert.Equal(new[] { "A001  Copper  Fail" }, local.Facade.Db.GetOverview());
				Assert.True(remote.Controller.AutoTestOps.AutoTestOpsStatus.ResultSaved);
			}
		}

		[Fact]
		public void RemoteGradesItsAutotestAgainstTheLimitTheLocalPushed()
		{
			const string losses = "loss=0.35,0.33,0.41,0.52,0.38,0.47,0.44,0.39,0.5,0.48,0.36,0.42";
			using (var local = new TestUnit("MPO", probe: "MPO", files: new[] { "mpo", losses }))
			{
				var cse = local.Facade.ManagedTestSetting.FetchData();
				// The smallest shared loss is 0.33 dB, so every channel exceeds 0.3 dB and the
				// remote must fail if it grades against the pushed limit.
				cse.TestSettingsMPO.loss_limit.Loss = 0.3f;
				local.Facade.ManagedTestSetting.PushDataToMemoryAndFile(cse);
				using (var remote = prvRemote("MPO", "MPO", "mpo", losses))
				{
					remote.WaitFor(() => remote.Facade.ManagedTestSetting.FetchData().TestSettingsMPO.loss_limit.Loss == 0.3f);
					remote.Click("Autotest");
					remote.WaitFor(() => remote.State == UIStates.TouchLens_Summary);
					Assert.Equal(ResultType.Fail, remote.Controller.AutotestDisplayResults.OverallResult);
				}
			}
		}

		[Fact]
		public void FiberRemoteShowsTheNetworksItHoldsFromTheLocal()
		{
			const string values = "length=120\nloss1=1.6\nloss2=1.5";
			Func<TestUnit, string[]> networks = u => u.Controller.AutotestDisplayResults.KeyPairList.Select(p => p.Key).Where(k => k.StartsWith("Network")).ToArray();
			// Run alone, the remote lists no networks. Paired, it waits for the two networks from
			// the local and shows them in the same order.
			using (var alone = prvRemote("Fiber", "MM", "fiber", values))
			{
				alone.Click("Autotest");
				alone.WaitFor(() => alone.State == UIStates.TouchLens_Summary);
				Assert.Empty(networks(alone));
			}
			using (var local = new TestUnit("Fiber", probe: "MM", files: new[] { "fiber", values }))
			using (var remote = prvRemote("Fiber", "MM", "fiber", values))
			{
				local.WaitFor(() => remote.Facade.ManagedTestSetting.FetchData().TestSettingsFx.fiberLimitSaved.fiber_network_limit.Length == 2);
				prvAutotestBothEnds(local, remote);
				Assert.Equal(new[] { "Network 1000BASE-SX", "Network 10GBASE-SR" }, networks(remote));
				Assert.Equal(networks(local), networks(remote));
			}
		}

		[Fact]
		public void EmptyOrMissingMessageIsDroppedAndTheNextOneStillArrives()
		{
			using (var local = new TestUnit("Copper"))
			using (var remote = prvRemote())
			{
				local.WaitFor(() => remote.Facade.ManagedTestSetting.FetchData().AutoTestInfoManaged.CableLabel == "A001");
				// An empty message event and a one-byte zero frame go first. The settings pushed
				// afterwards must still reach the remote, and no message is left queued.
				remote.Raise("SIGMA_MESSAGE_RECEIVED");
				local.Hardware.Send(new byte[] { 0 });
				var labels = local.Facade.LabelSettingData.FetchData();
				labels.CurrentLabel = "Z009";
				local.Facade.PushMessageController.PushSettingsToRemote();
				remote.WaitFor(() => remote.Facade.LabelSettingData.FetchData().CurrentLabel == "Z009");
				Assert.Null(remote.Facade.SigmaComms.GetSigmaMessage());
			}
		}
	}
}
