/*
 * Drives the unit's UI controller through a TestUnit harness. Each test builds a unit of a given
 * type inside a using block, so the unit is disposed at the end. The test then raises hardware
 * events by name or clicks named controls. Next it polls with WaitFor until the form text, the UI
 * state or the simulated hardware matches. The last test also calls DisplaySwitcherViewMind
 * statically, without a unit.
 */
using System;
using System.IO;
using Sigma.Model.Data;
using Sigma.Model.ViewMind;
using Xunit;

namespace Sigma.Tests
{
	public class UnitTests
	{
		[Theory]
		[InlineData("Copper", "None")]
		[InlineData("Fiber", "MM")]
		[InlineData("MPO", "MPO")]
		public void LocalUnitStartsWithItsSettingsLimitsAndSiteDatabase(string type, string probe)
		{
			using (var u = new TestUnit(type, probe: probe))
			{
				// The later asserts depend on startup being finished, so this waits for both the
				// battery text and the Ready title.
				u.WaitFor(() => u.Text("Battery") == "Battery 77%" && u.Text("Title") == "Ready");
				Assert.Equal(type + " local", u.Text("Unit"));
				Assert.True(File.Exists(Path.Combine(u.Data, "Databases", "Site1.db")));
				Assert.Equal(UIStates.UISTATE_AUTOTESTREADY, u.State);
				var cse = u.Facade.ManagedTestSetting.FetchData();
				// Only a Fiber unit should have saved fiber network limits; Copper and MPO expect
				// an empty array.
				Assert.Equal(type == "Fiber" ? new[] { "1000BASE-SX", "10GBASE-SR" } : new string[0], cse.TestSettingsFx.fiberLimitSaved.fiber_network_limit);
			}
		}

		[Fact]
		public void TopBarFollowsBatteryBluetoothAndClock()
		{
			using (var u = new TestUnit("Copper"))
			{
				// The battery value is rewritten to 12 before the change event is raised, so
				// seeing 12% rather than the starting 77% shows the event made the unit read it
				// again.
				u.Write("unit", "type=Copper\nlocal=true\nbattery=12\nprobe=None\nfarend=WiremapMode");
				u.Raise("BATTERY_LEVEL_CHANGED");
				u.Raise("BLUETOOTH_CONNECTED");
				u.Facade.SigmaDateTime.SetSystemUtcTime(new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc));
				u.Raise("TIMER_TICK");
				// Only a prefix of the clock text is compared, so its exact format after the day
				// digit is not pinned down.
				u.WaitFor(() => u.Text("Battery") == "Battery 12%" && u.Form.Controls.Find("Bluetooth", true)[0].Visible && u.Text("DateTime").StartsWith("2030-01-0"));
				u.Raise("BLUETOOTH_DISCONNECTED");
				u.WaitFor(() => !u.Form.Controls.Find("Bluetooth", true)[0].Visible);
			}
		}

		[Fact]
		public void FarEndSwitchesTheToneOnlyFromTheReadyScreenAndWithoutTalkset()
		{
			using (var u = new TestUnit("Copper"))
			{
				u.Raise("FAR_END_TONE_ON");
				u.WaitFor(() => u.State == UIStates.UISTATE_TONEENABLED && u.Hardware.ToneOn);
				u.Raise("FAR_END_TONE_OFF");
				u.WaitFor(() => u.State == UIStates.UISTATE_AUTOTESTREADY && !u.Hardware.ToneOn);
				u.Raise("TALKSET_ON");
				u.Raise("FAR_END_TONE_ON");
				// Settle replaces WaitFor here because the expected outcome is no change: with the
				// talkset on, the far-end request must be ignored.
				u.Settle();
				Assert.Equal(UIStates.UISTATE_AUTOTESTREADY, u.State);
				u.Click("Tone");
				Assert.Equal(UIStates.TOOLS_TONEGEN, u.State);
				u.Raise("TALKSET_OFF");
				u.Raise("FAR_END_TONE_OFF");
				// On the tone generator screen the far-end signal only updates the title.
				u.WaitFor(() => u.Text("Title") == "Tone generator OFF");
			}
		}

		[Fact]
		public void ExitClosesTheDatabaseStopsTheDeviceAndClosesTheWindow()
		{
			using (var u = new TestUnit("Copper"))
			{
				u.Click("Exit");
				u.WaitFor(() => !u.Form.Visible);
				Assert.Throws<InvalidOperationException>(() => u.Facade.Db.GetOverview());
				u.Facade.Db = null;
			}
		}

		[Fact]
		public void UnitRunsOnlyItsOwnTestTypesAndSaysWhyNot()
		{
			Assert.True(DisplaySwitcherViewMind.CanSwitchBasedFromUnitInfoBootupType(UnitInfoOnBootUp.Fiber, TestType.fxSinglemode));
			Assert.False(DisplaySwitcherViewMind.CanSwitchBasedFromUnitInfoBootupType(UnitInfoOnBootUp.Copper, TestType.MPO));
			Assert.True(DisplaySwitcherViewMind.CanSwitchBasedFromUnitInfoBootupType(UnitInfoOnBootUp.MPO, TestType.MPO));
			using (var u = new TestUnit("Copper"))
			{
				var switcher = u.Controller.InterfaceSwitchingManager.DisplaySwitcher;
				// An empty message means the unit may run that test type.
				Assert.Equal("A Copper unit cannot run MPO tests.", switcher.GetStringBasedFromUnitInfoAndSelectedTestType(UnitInfoOnBootUp.Copper, TestType.MPO));
				Assert.Equal(string.Empty, switcher.GetStringBasedFromUnitInfoAndSelectedTestType(UnitInfoOnBootUp.Copper, TestType.Copper));
				Assert.Equal(TestTypeGroup.Copper, switcher.GetCurrentTestTypeGroup());
			}
		}
	}
}
