/*
 * Declares the contracts between the model and its controllers and views: database saving,
 * autotest control, timeouts, result strategies, message boxes and device event observation.
 * IObserverEvent receives the DalrovoEventId values that DalrovoFacade.Attach decodes from device
 * event names, and IEventRestriction exposes two flags for enabling events.
 */
using System.Windows.Forms;
using Sigma.Model.Data;
using Sigma.Model.ViewMind;
using Xport.APIs.DatabaseModule;

namespace Sigma.Model.Interfaces
{
	public interface IDatabaseControllerOps
	{
		ErrorCodeDB PerformDatabaseResultSaving(SigmaTestResult testResult);

		ErrorCodeDB InitDbs();

		ErrorCodeDB CreateOrOpenIfExistDbBasedFromSiteName();
	}

	public interface IAutoTestControllerOps
	{
		AutotestStatusData AutoTestOpsStatus { get; }

		void DiscardTestResult();

		void SetResultToAlreadySaved();

		void SetResultToUnSaved();

		void PushManagedTestSettingsToTestSettingsUnmanaged();

		SigmaTestResult PrepareAndGetSigmaTestResultFromTestResults(TestType test_type);

		void abortCurrentAutoTestDueToError(UIStates uiState, bool bStopAutotest);

		void setReferenceCompleted(SetReferenceCompletedE s);

		void ActOnAutotestStartedEvent();

		void AutoTest_CompletedActOnEvent();

		void PerformAutoTest(AutoTestInitiator a);

		void performSetReference(bool performCalib);

		void performWiremapFromTools();
	}

	public interface IAutotestTimeoutController
	{
		void TimeoutFailureHandler();
	}

	public interface IControllerTouchLensOperation
	{
		void InitiateAutoTestFromEvent(bool startedOnConnect);
	}

	public interface IStrategyAutotestDataToGui
	{
		SigmaTestResult GetSigmaTestResult();
	}

	public interface IStrategyAutotestDataToGuiManager
	{
		void ChangeStrategy(AutotestMenuStrategyE s);

		IStrategyAutotestDataToGui IStrategyAutotestDataToGui { get; }

		WiremapBitmapManager WiremapBitmapManager { get; }
	}

	public interface ISigmaMessageBox
	{
		/// <summary>
		/// The delay defaults to 0 ms.
		/// </summary>
		void CloseAsync(int delayMs = 0);

		void ShowModalMode(string text);

		void ShowMessageBoxOk(string text);

		/// <summary>
		/// Returns the button the user chose.
		/// </summary>
		DialogResult ShowMessageBox(string caption, string text, MessageBoxIcon icon, MessageBoxButtons buttons);
	}

	/// <summary>
	/// Declares no members.
	/// </summary>
	public interface ISigmaHelp
	{
	}

	public interface IDataViewList
	{
	}
}

namespace Sigma.Model.ObserverPattern
{
	public interface IObserverEvent
	{
		void Update(DalrovoEventId id);
	}

	public interface IEventRestriction
	{
		void SetEventEnableFlag(bool b);

		void SetSelectEventEnableFlag(bool b);
	}
}
