/*
 * Picks and prepares the screen shown after an autotest, with one subclass each for copper, fiber
 * and MPO results. The shared entry method installs the strategy for the new data, stores the UI
 * data on the controller's display-results object, and then, only for the v1GenTwo or Sc1Tc device
 * states and only when asked, runs the subclass's view step. Each view step reads the managed
 * result through the strategy just installed, builds the key/value margin lists, and moves the
 * state machine to a summary or follow-up screen.
 */
using System;
using System.Data;

using Sigma.Model.Data;
using Sigma.Model.Utilities;
using Sigma.Model.Localization;
using Sigma.Model.Rules;
using Sigma.Model.ViewMind;

namespace Sigma.Controller
{
	/// <summary>
	/// Subclasses must assign mAbstractController in their constructors; the base class never sets
	/// it, and every member dereferences it.
	/// </summary>
	public abstract class ABaseAutoTestDataDisplay
	{
		protected AbstractGenericActionController mAbstractController;

		/// <summary>
		/// Only the copper subclass returns a state; the fiber and MPO versions throw
		/// unconditionally.
		/// </summary>
		public abstract UIStates GetUiStateForData(SigmaTestResult sigmaTestRes);
		protected abstract void protProcessAutotestResultView();

		protected bool protIsUnitLocal()
		{
			return mAbstractController.ModelMediatorFacade.UnitInfo.IsLocal();
		}
	
		/// <summary>
		/// Performance log lines carry a running counter so each checkpoint can be told apart: 0
		/// and 1 before the strategy change, 2 after it, and 3 and 4 around the view step.
		/// </summary>
		public void ChangeBehaviorAndPrepareViewAndProcessTestResult(AutoTestUiMindData uiMindData, bool processautotestresultview) 
		{
			var b = 0;
			TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("inside ChangeBehaviorAndPrepareViewAndProcessTestResult " + b++);
			var s = uiMindData.strategy;
			DeviceState deviceState = mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.DeviceState;	

			TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("inside ChangeBehaviorAndPrepareViewAndProcessTestResult " + b++);

			var isV1GenTwo = deviceState == DeviceState.v1GenTwo;
			var isTcOrSc1 = deviceState == DeviceState.Sc1Tc;

			// The strategy must change before the view step, because each subclass fetches its
			// result through StrategyAutotestDataToGuiManager.IStrategyAutotestDataToGui.
			mAbstractController.StrategyAutotestDataToGuiManager.ChangeStrategy(s);			
			TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("inside ChangeBehaviorAndPrepareViewAndProcessTestResult " + b++);

			mAbstractController.AutotestDisplayResults.autoTestUiMindData = uiMindData;	
		
			// For any other device state the UI data is stored but no screen change happens,
			// whatever processautotestresultview says.
			if (isV1GenTwo || isTcOrSc1) 
			{
				if (processautotestresultview) 
				{
					TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("inside if processautotestresultview " + b++);
					protProcessAutotestResultView();
					TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("inside if processautotestresultview " + b++);
				}
			}
		}
	}

	public class AutoTestDataDisplayCopperOpsV1: ABaseAutoTestDataDisplay
	{
		public AutoTestDataDisplayCopperOpsV1(AbstractGenericActionController a):base() 
		{
			this.mAbstractController = a;
		}

		/// <summary>
		/// The UI state comes only from the copper summary parameters, through CopperUtilities.
		/// </summary>
		public override UIStates GetUiStateForData(SigmaTestResult sigmaTestRes) 
		{
			var cu = sigmaTestRes.cuTestResultFullManaged.SummaryResults.copperResultParameters;

			return CopperUtilities.GetUiStateForDataDisplay(cu);
		}

		protected override void protProcessAutotestResultView()
		{
			var i = 0;
			var settings = mAbstractController.ModelMediatorFacade.ManagedTestSetting.FetchData();
			var deviceState = mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.DeviceState;

			TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("inside UnmanagedTestResultToManagedTestResults" + i++);
			var isV1GenTwo = deviceState == DeviceState.v1GenTwo;
			var lmu = mAbstractController.ModelMediatorFacade.ManagedSystemSetting.FetchData().LengthMetricUnit;
			SigmaTestResult mgdSgmResult = mAbstractController.StrategyAutotestDataToGuiManager.IStrategyAutotestDataToGui.GetSigmaTestResult();

			TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("inside UnmanagedTestResultToManagedTestResults" + i++);
			// The wiremap bitmap is built with the system length unit before the margin lists,
			// which receive rules taken from the same result.
			mAbstractController.StrategyAutotestDataToGuiManager.WiremapBitmapManager.CreateBitMapAndAssignToMembers(mgdSgmResult, lmu);
			TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("inside UnmanagedTestResultToManagedTestResults" + i++);
			mAbstractController.AutotestDisplayResults.CreateKeyPairListMargins(mgdSgmResult, true, true, SigmaTestResultUtility.getRulesFromSigmaTestResult(mgdSgmResult));
			TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("inside UnmanagedTestResultToManagedTestResults" + i++);
								
			// On v1GenTwo the summary screen depends only on the single-ended setting. Other
			// states ask the controller's current display ops, which after a copper switch is an
			// instance of this class, for a state derived from the result.
			if (isV1GenTwo) {
				if (settings.TestSettingsCu.SingleEndedTestEnabled == false) {					
					mAbstractController.ModelMediatorFacade.StateMachineController.SetCurrentState(UIStates.TouchLens_Summary, false);					
				} else {
					mAbstractController.ModelMediatorFacade.StateMachineController.SetCurrentState(UIStates.TouchLens_CopperSingleSummary, false);					
				}
			} else {
				var resultToDisplay = mAbstractController.AutoTestDataDisplayOps.GetUiStateForData(mgdSgmResult);
				mAbstractController.ModelMediatorFacade.StateMachineController.SetCurrentState(resultToDisplay, false, false);
			}
		}
	}

	public class AutoTestDataDisplayOpsFiberV1 : ABaseAutoTestDataDisplay
	{
		public AutoTestDataDisplayOpsFiberV1(AbstractGenericActionController a) : base() 
		{
			this.mAbstractController = a;
		}

		protected override void protProcessAutotestResultView()
		{
			SigmaTestResult mgdSgmResult = mAbstractController.StrategyAutotestDataToGuiManager.IStrategyAutotestDataToGui.GetSigmaTestResult();
			var isFileBasedLabeling = mAbstractController.ModelMediatorFacade.LabelSettingData.FetchData().IsFileBasedLabeling();
			// Fiber margins are built with no rules argument.
			mAbstractController.AutotestDisplayResults.CreateKeyPairListMargins(mgdSgmResult, true, true, null);

			// Bit 0 of fiberTestParameters set and link validation inactive selects the
			// network-limit path. For example, 0x03 with linkValidationActive 0 takes it, while
			// 0x02 goes to the summary.
			if ((mgdSgmResult.fxTestResultFullManaged.fiber_test_result_summary.fiberTestParameters & 0x01) != 0 &&

				mgdSgmResult.fxTestResultFullManaged.fiber_test_result_configuration.updatedFiberLimit.linkValidationActive == 0) 
			{
				DebuggerFactory.DefaultDebugger.WriteLine("UIStates.Autotest_FiberNetworkLimit");

				// A local unit shows the network-limit screen. Any other unit returns to the home
				// summary and shows a finish-job message, worded for file-based or menu labeling,
				// which is closed after CLOSE_ASYNC_DELAY.
				if (mAbstractController.ModelMediatorFacade.UnitInfo.IsLocal())					
				{
					mAbstractController.ModelMediatorFacade.StateMachineController.SetCurrentState (UIStates.TouchLens_FiberNetworkLimit, false);
				} else {				
					mAbstractController.ModelMediatorFacade.StateMachineController.SetCurrentState(UIStates.TouchLens_BackToHomeAutotestSummary, true);
					if (isFileBasedLabeling) {
						mAbstractController.ModelMediatorFacade.SigmaMessageBox.ShowModalMode(mAbstractController.ModelMediatorFacade.LanguageMgrController.GetString(LanguageKey.SCREEN_AUTOTEST_LABEL_FINISH_JOB_MSG));
					} else {
						mAbstractController.ModelMediatorFacade.SigmaMessageBox.ShowModalMode(mAbstractController.ModelMediatorFacade.LanguageMgrController.GetString(LanguageKey.SCREEN_AUTOTEST_MENU_FINISH_JOB_MSG));
					}

					mAbstractController.ModelMediatorFacade.SigmaMessageBox.CloseAsync (AbstractGenericActionController.CLOSE_ASYNC_DELAY);
				}
			} else {
				DebuggerFactory.DefaultDebugger.WriteLine("UIStates.TouchLens_Autotest");
				mAbstractController.ModelMediatorFacade.StateMachineController.SetCurrentState(UIStates.TouchLens_Summary, false);
			}

			DebuggerFactory.DefaultDebugger.WriteLine("fiberTestParameters " + mgdSgmResult.fxTestResultFullManaged.fiber_test_result_summary.fiberTestParameters);
		}

		public override UIStates GetUiStateForData(SigmaTestResult sigmaTestRes) 
		{
			throw new System.Exception();
		}
	}

	public class AutoTestDataDisplayOpsMPOV1 : ABaseAutoTestDataDisplay
	{
		public AutoTestDataDisplayOpsMPOV1(AbstractGenericActionController a) : base()
		{
			this.mAbstractController = a;
		}

		protected override void protProcessAutotestResultView()
		{
			SigmaTestResult mgdSgmResult = mAbstractController.StrategyAutotestDataToGuiManager.IStrategyAutotestDataToGui.GetSigmaTestResult();
			mAbstractController.AutotestDisplayResults.CreateKeyPairListMargins(mgdSgmResult, true, true, null);
			// MPO results always go straight to the summary screen after the margin lists are
			// built.
			mAbstractController.ModelMediatorFacade.StateMachineController.SetCurrentState(UIStates.TouchLens_Summary, false);					
		}

		public override UIStates GetUiStateForData(SigmaTestResult sigmaTestRes) 
		{
			throw new System.Exception();
		}
	}
}
