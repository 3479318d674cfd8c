/*
 * Drives full autotest runs through the UI of one TestUnit. Each test writes simulated result
 * files into the unit's device folder and starts a run with a click or a device event. It then
 * waits on the state machine and checks the saved overview, the label counter and the controller's
 * results.
 */
using System.Linq;
using Sigma.Model.Data;
using Sigma.Model.ViewMind;
using Xunit;

namespace Sigma.Tests
{
	public class AutotestTests
	{
		/// <summary>
		/// Simulated copper result as newline-separated key=value lines. farpins gives the far-end
		/// pin for wires 1 to 8 in order, so the wiremap is straight. Other tests derive faults
		/// from it with string Replace.
		/// </summary>
		public const string GoodCopper = "farpins=1,2,3,4,5,6,7,8\nlength=42.5\ninsertion_loss=12.4\nnext=41.2\nreturn_loss=16.8";

		[Fact]
		public void CopperAutotestReachesSummaryAndAutosaves()
		{
			using (var u = new TestUnit("Copper", files: new[] { "copper", GoodCopper }))
			{
				// AutoSave is pushed to memory and file before the click. Reaching the summary
				// then stores the result as A001 and moves the label to A002.
				var labels = u.Facade.LabelSettingData.FetchData();
				labels.AutoSave = true;
				u.Facade.LabelSettingData.PushDataToMemoryAndFile(labels);
				u.Click("Autotest");
				u.WaitFor(() => u.State == UIStates.TouchLens_Summary);
				Assert.Equal(new[] { "A001  Copper  Pass" }, u.Facade.Db.GetOverview());
				Assert.Equal("A002", u.Facade.LabelManagerController.GetCurrentTrimmedLabel());
				u.WaitFor(() => u.Text("Title") == "Summary: PASS");
			}
		}

		[Fact]
		public void CopperWiremapFaultGoesToWiremapPageUnsaved()
		{
			// Replacing 3,4,5,6 with 6,4,5,3 swaps the far ends of wires 3 and 6. The run stops at
			// the wiremap page and nothing reaches the database.
			using (var u = new TestUnit("Copper", files: new[] { "copper", GoodCopper.Replace("3,4,5,6", "6,4,5,3") }))
			{
				u.Click("Autotest");
				u.WaitFor(() => u.State == UIStates.UISTATE_WIREMAP);
				Assert.NotNull(u.Controller.StrategyAutotestDataToGuiManager.WiremapBitmapManager.WiremapBitmap);
				Assert.False(u.Controller.AutoTestOps.AutoTestOpsStatus.ResultSaved);
				Assert.Empty(u.Facade.Db.GetOverview());
			}
		}

		[Fact]
		public void WiremapFromToolsShowsTheWiremapPageWhetherItPassesOrNot()
		{
			using (var u = new TestUnit("Copper", files: new[] { "wiremap", "farpins=1,2,3,4,5,6,7,8" }))
			{
				u.Click("Wiremap");
				u.WaitFor(() => u.State == UIStates.UISTATE_WIREMAP && u.Facade.DalrovoFacade.Common.DeviceState == DeviceState.NoneSelected);
				// The state is reset by hand so the second Wiremap click starts a new run. The
				// rewritten file reports pin 7 as 0, and the page still appears.
				u.Facade.StateMachineController.SetCurrentState(UIStates.UISTATE_AUTOTESTREADY);
				u.Write("wiremap", "farpins=1,2,3,4,5,6,0,8");
				u.Click("Wiremap");
				u.WaitFor(() => u.State == UIStates.UISTATE_WIREMAP);
			}
		}

		[Fact]
		public void FiberAutotestShowsTheNetworkLimitPageWhenTheSettingsAskForIt()
		{
			using (var u = new TestUnit("Fiber", probe: "MM", files: new[] { "fiber", "length=120\nloss1=1.6\nloss2=1.5" }))
			{
				u.Click("Autotest");
				u.WaitFor(() => u.State == UIStates.TouchLens_Summary);
				Assert.Equal(ResultType.Pass, u.Controller.AutotestDisplayResults.OverallResult);
				// After the first run reaches the summary, fiberTestParameters = 1 has to be
				// pushed into the unmanaged settings. The controller also has to be ready again
				// before the second click lands on the network limit page.
				var cse = u.Facade.ManagedTestSetting.FetchData();
				cse.TestSettingsFx.fiberTestParameters = 1;
				u.Facade.ManagedTestSetting.PushDataToMemoryAndFile(cse);
				u.Controller.AutoTestOps.PushManagedTestSettingsToTestSettingsUnmanaged();
				u.Facade.StateMachineController.SetCurrentState(UIStates.UISTATE_AUTOTESTREADY);
				u.WaitFor(() => u.Controller.ControllerOps.IsControllerReady());
				u.Click("Autotest");
				u.WaitFor(() => u.State == UIStates.TouchLens_FiberNetworkLimit);
				Assert.Contains(u.Controller.AutotestDisplayResults.KeyPairList, p => p.Key == "Network 10GBASE-SR" && p.Value == "Pass");
			}
		}

		[Fact]
		public void MpoAutotestFailsOnAChannelOverTheLossLimit()
		{
			using (var u = new TestUnit("MPO", probe: "MPO", files: new[] { "mpo", "loss=0.4,0.5,0.4,0.5,0.4,0.5,0.4,0.5,0.4,0.5,0.4,1.8" }))
			{
				u.Click("Autotest");
				u.WaitFor(() => u.State == UIStates.TouchLens_Summary);
				var r = u.Controller.StrategyAutotestDataToGuiManager.IStrategyAutotestDataToGui.GetSigmaTestResult().mpoTestResultFullManaged;
				Assert.Equal(ResultType.Fail, r.overallResult);
				// Only the twelfth channel, at 1.8 dB, is over the limit; the other eleven read
				// 0.4 or 0.5 dB.
				Assert.Equal(new[] { "Channel 12 (dB)" }, r.Channels.Where(c => c.Result == ResultType.Fail).Select(c => c.Name));
			}
		}

		[Fact]
		public void DeviceButtonStartsTheAutotest()
		{
			using (var u = new TestUnit("Copper", files: new[] { "copper", GoodCopper }))
			{
				u.Raise("AUTOTEST_STARTED");
				u.WaitFor(() => u.State == UIStates.TouchLens_Summary);
			}
		}

		[Fact]
		public void AutotestThatNeverCompletesTimesOut()
		{
			using (var u = new TestUnit("Copper"))
			{
				u.Click("Autotest");
				Assert.Equal(UIStates.UISTATE_AUTOTESTING, u.State);
				// Only the unit file exists, so the run stays in UISTATE_AUTOTESTING. The 24
				// raised ticks then expire it into FAILURE_T_ERROR and leave the controller ready.
				for (int i = 0; i < 24; i++)
				{
					u.Raise("TIMER_TICK");
				}
				u.WaitFor(() => u.State == UIStates.FAILURE_T_ERROR);
				Assert.True(u.Controller.AutoTestOps.AutoTestOpsStatus.TimedOut);
				Assert.True(u.Controller.ControllerOps.IsControllerReady());
			}
		}

		[Theory]
		[InlineData("AUTOTEST_ERROR")]
		[InlineData("RQuickTestFiberAdapterSerialMismatch")]
		public void DeviceErrorAbortsTheAutotest(string error)
		{
			using (var u = new TestUnit("Copper"))
			{
				u.Click("Autotest");
				// Either error event aborts the run back to NONE_SELECTED and frees the
				// controller.
				u.Raise(error);
				u.WaitFor(() => u.State == UIStates.NONE_SELECTED);
				Assert.False(u.Controller.ControllerOps.ControllerBusyAtAutotest());
				Assert.Equal(DeviceState.NoneSelected, u.Facade.DalrovoFacade.Common.DeviceState);
			}
		}
	}
}
