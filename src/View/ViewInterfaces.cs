/*
 * Declares the contracts the controller uses to reach parts of the view: value refresh, the save
 * button, headers, autotest completion and autosave, top-bar status, master-view refresh and exit,
 * and the result of setting a reference. Several of these interfaces declare no members.
 */
using Sigma.Model.Data;

namespace Sigma.View
{
	/// <summary>
	/// Adds nothing to CheckBox.
	/// </summary>
	public class OptionLabel : System.Windows.Forms.CheckBox
	{
	}

	public interface IViewAutoRefreshValueDisplay
	{
		void AutoRefreshDisplay();
	}

	public interface IViewAutoTestButton
	{
		void SetButtonSaveToFalse();
	}

	public interface IViewAutotestUpdateHeaders
	{
		void UpdateHeader(string label);
	}

	public interface AutotestEventFinishNotification
	{
		/// <summary>
		/// Returns a flag about autosave processing after a test.
		/// </summary>
		bool AutosaveProcessing();

		void NotifyAutotestFinished();
	}

	public interface IViewMessageBox
	{
	}

	public interface IViewTopBar
	{
		void SetBatteryLevel(int level);

		void SetBluetoothVisibility(bool on);

		void RefreshDateTime();
	}

	public interface IViewMasterView
	{
		void ForceRefresh();

		void Exit();
	}

	public interface IViewLearnViewNvp
	{
	}

	public interface IViewInspectionProbe
	{
	}

	public interface IViewPowerMeterUpdate
	{
	}

	public interface IViewMPOReferenceUpdate
	{
	}

	public interface IViewSetReferenceUpdate
	{
		void AfterSetReference(SetReferenceCompletedE s);
	}

	public interface IViewOps
	{
		void SetViewBatteryReading();

		void SetBluetoothVisibility(bool on);

		void HeaderDateTimeRefresh();
	}
}
