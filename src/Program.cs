/*
 * Starts the application: builds the main form, wires the controller, views and device together,
 * starts the device's standard-input reader and runs the message loop on the STA thread. Join
 * wires things in a fixed order. Views and saving are registered with the strategy changer first,
 * and the first test screen is chosen from the unit type found at boot. Managed settings are then
 * pushed to the device, the form and event controller are hooked up, and databases are opened. The
 * device link is connected last.
 */
using System;
using System.Windows.Forms;
using Dalrovo.Hardware;
using Sigma.Controller;
using Sigma.Model.Communications;
using Sigma.Model.Data;
using Sigma.Model.ObserverPattern;
using Sigma.Model.ViewMind;
using Sigma.View;

namespace Sigma
{
	public static class Program
	{
		[STAThread]
		static void Main()
		{
			var form = new MainForm();
			Join(form, EventControllerFor);
			TesterDevice.Current.ReadStandardInput();
			Application.Run(form);
		}

		public static IObserverEvent EventControllerFor(AbstractGenericActionController c)
		{
			var ec = EventController.getUniqueInstance();
			ec.GetActionController(c);
			return ec;
		}

		public static AbstractGenericActionController Join(MainForm form, Func<AbstractGenericActionController, IObserverEvent> events)
		{
			// The unit settings must hold a local entry that parses as True or False; bool.Parse
			// throws otherwise.
			var isLocal = bool.Parse(TesterDevice.Read(TesterDevice.SettingFolder, "unit")["local"]);
			var c = new AbstractGenericActionController(isLocal);
			var f = c.ModelMediatorFacade;
			var device = TesterDevice.Current;
			var saving = new AutotestCommonSavingV1(c);
			var s = c.StrategyChanger;
			c.ViewUtilityController = new ViewUtilityController(form);
			c.InterfaceSwitchingManager = new InterfaceSwitchingManagerFacade(c);
			c.StrategyAutotestDataToGuiManager = new StrategyAutotestDataToGuiManager(f.TestResultsContainer);
			c.AutotestCommonSaving = saving;
			c.ViewKeyboardInputBox = new KeyboardInputBoxV1();
			s.ChangeAutotestEventFinishNotification(saving);
			s.AddIViewTestButton(saving);
			s.AddAutotestUpdateHeaders(saving);
			s.ChangeTopBarView(form);
			s.ChangeMasterView(form);
			s.ChangeViewSetReferenceUpdate(form);
			s.ChangeTouchLensOperation(form);
			s.SetIViewToneOps(form);
			s.SetIViewCloudButtonOps(form);
			s.AddAutoRefreshViews(form);
			s.AddAutoRefreshViewData(form);
			s.ChangeSigmaCommunication(new SigmaCommV1(device));
			f.StateMachineController.MasterView = form;
			var unit = f.UnitInfo.UnitTypeOnBootUp;
			// A copper unit boots to copper, a fiber unit to multimode fiber, and any other unit
			// type to MPO.
			var testType = (unit == UnitInfoOnBootUp.Copper) ? TestType.Copper : (unit == UnitInfoOnBootUp.Fiber) ? TestType.fxMultimode : TestType.MPO;
			c.InterfaceSwitchingManager.DisplaySwitcher.Switch(DisplaySwitcherViewMind.GetTestTypeGroup(testType), testType);
			c.AutoTestOps.PushManagedTestSettingsToTestSettingsUnmanaged();
			form.Initialize(c, saving);
			// The events delegate turns the controller into the observer attached to the device
			// facade; Main passes EventControllerFor.
			f.DalrovoFacade.Attach(events(c));
			c.ControllerOps.Initialize();
			c.ControllerOps.SetControllerReadyState(true);
			c.DatabaseControllerOps.InitDbs();
			c.DatabaseControllerOps.CreateOrOpenIfExistDbBasedFromSiteName();
			device.ConnectLink(isLocal);
			return c;
		}
	}
}
