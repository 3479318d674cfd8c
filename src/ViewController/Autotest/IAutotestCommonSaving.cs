/*
 * Contract for autotest saving views: subscribe widgets, set the parent form and origin before
 * showing, save, and refresh label, header and save button.
 */
using System.Windows.Forms;
using Sigma.Model.Data;

namespace Sigma.View
{
	public interface IAutotestCommonSaving : IViewAutoTestButton, AutotestEventFinishNotification, IViewAutotestUpdateHeaders
	{
		void Subscribe(AutotestSaveDataUi uiData);

		void SetParentForm(Control c);

		void SetupBeforeShow(SaveFromE origin);

		void PerformSaveResult();

		void UpdateCurrentLabelAndHeader();

		void SetSaveButton(bool enabled);

		void Initialize();
	}
}
