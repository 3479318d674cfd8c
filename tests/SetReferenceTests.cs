/*
 * Runs set reference on copper, fiber and MPO units, with the outcome taken from the simulated
 * calibration file. Checks the messages shown and the state the unit is left in.
 */
using System.Windows.Forms;
using Sigma.Model.Data;
using Sigma.Model.ViewMind;
using Xunit;

namespace Sigma.Tests
{
	public class SetReferenceTests
	{
		/// <summary>
		/// Returns the unit undisposed for the caller's using block. It waits for the outcome's
		/// message and an idle controller, then expects the progress message and NoneSelected.
		/// </summary>
		private static TestUnit prvSetReference(string type, string probe, string outcome, string message)
		{
			var u = new TestUnit(type, probe: probe, files: new[] { "calibration", "outcome=" + outcome });
			u.Click("SetReference");
			u.WaitFor(() => u.Messages.Contains(message) && !u.Controller.ControllerOps.ControllerBusyAtAutotest());
			Assert.Contains("Set reference in progress...", u.Messages);
			Assert.Equal(DeviceState.NoneSelected, u.Facade.DalrovoFacade.Common.DeviceState);
			return u;
		}

		[Fact]
		public void CopperSetReferenceSucceedsOnlyWithTheRemoteInWiremapMode()
		{
			using (var u = new TestUnit("Copper", files: new[] { "calibration", "outcome=SETREF_SuccessfulSetReference", "copper", AutotestTests.GoodCopper }))
			{
				// With Answer None, boxes are recorded but given no result, so the single-form
				// wait needs the box to close by itself. The second attempt reports the far end
				// NotConnected and gets the adapter message.
				u.Answer = DialogResult.None;
				u.Click("SetReference");
				u.WaitFor(() => u.Messages.Contains("Set reference succeeded.") && Application.OpenForms.Count == 1 && u.Controller.ControllerOps.IsControllerReady());
				u.Click("Autotest");
				u.WaitFor(() => u.State == UIStates.TouchLens_Summary);
				u.Answer = DialogResult.Yes;
				u.Write("unit", "type=Copper\nlocal=true\nbattery=77\nprobe=None\nfarend=NotConnected");
				u.Click("SetReference");
				u.WaitFor(() => u.Messages.Contains("Incorrect adapter: connect the remote unit in wiremap mode."));
			}
		}

		[Theory]
		[InlineData("SETREF_SetReferenceSucceeded", "Set reference successful.")]
		[InlineData("SETREF_JumperIsOpenOnRemote", "Check the reference jumper on the remote unit.")]
		[InlineData("SETREF_JumperIsOpenOnLocal", "Power meter reading too low: check the reference jumper.")]
		[InlineData("SETREF_SetReferenceFailed_Itself", "Set reference failed.")]
		public void FiberSetReferenceReportsEachOutcome(string outcome, string message)
		{
			using (var u = prvSetReference("Fiber", "MM", outcome, message))
			{
				Assert.NotEqual(default(System.DateTime), u.Facade.ManagedTestSetting.FetchData().TestSettingsFx.setRefDate);
			}
		}

		[Fact]
		public void MpoSetReferenceCompletesAndCalibrationOnHomeCompletesWithCalib()
		{
			using (var u = new TestUnit("MPO", probe: "MPO", files: new[] { "calibration", "outcome=SET_IP_REFERENCE" }))
			{
				u.Click("SetReference");
				u.WaitFor(() => u.Controller.ControllerOps.IsControllerReady() && u.State == UIStates.UISTATE_HOME);
				// The progress box is the only one recorded, and the test ends once it has closed.
				Assert.Equal(new[] { "Set reference in progress..." }, u.Messages);
				u.WaitFor(() => Application.OpenForms.Count == 1);
			}
		}
	}
}
