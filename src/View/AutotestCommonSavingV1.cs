/*
 * Drives the save section shared by result screens. It keeps each subscribed AutotestSaveDataUi in
 * step and saves the shown result locally, or sends its label to the other unit when this unit is
 * not local. It also refreshes the next label, limit, current label and pass/fail colour. All
 * control updates go through prvOnUi against the control given by SetParentForm.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Sigma.Controller;
using Sigma.Model.Data;
using Sigma.Model.Utilities;
using Xport.APIs.DatabaseModule;

namespace Sigma.View
{
	public class AutotestCommonSavingV1 : IAutotestCommonSaving
	{
		private AbstractGenericActionController mController;
		private readonly List<AutotestSaveDataUi> mUis = new List<AutotestSaveDataUi>();
		private Control mParent;

		public AutotestCommonSavingV1(AbstractGenericActionController c)
		{
			mController = c;
		}

		private void prvOnUi(DelegateVoidReturnVoidParam d)
		{
			ViewUtilityCrossCut.ViewMethodAutoInvokeIfNeeded(mParent, d);
		}

		public void Subscribe(AutotestSaveDataUi uiData)
		{
			mUis.Add(uiData);
			// Clicking Save on any subscribed UI runs PerformSaveResult.
			uiData.UiButtonSave.Click += (s, e) => PerformSaveResult();
		}

		public void SetParentForm(Control c)
		{
			mParent = c;
		}

		public void SetupBeforeShow(SaveFromE origin)
		{
			foreach (var ui in mUis)
			{
				ui.Origin = origin;
			}
			UpdateCurrentLabelAndHeader();
		}

		public void PerformSaveResult()
		{
			var f = mController.ModelMediatorFacade;
			var result = mController.StrategyAutotestDataToGuiManager.IStrategyAutotestDataToGui.GetSigmaTestResult();
			// Does nothing when there is no result or when it has already been saved.
			if (result == null || mController.AutoTestOps.AutoTestOpsStatus.ResultSaved)
			{
				return;
			}
			if (!f.UnitInfo.IsLocal())
			{
				// A non-local unit only sends the label for validation; nothing is stored here.
				f.PushMessageController.PushLabelForValidation(result.autotestInfoCommonManaged.CableLabel);
			}
			else if (mController.DatabaseControllerOps.PerformDatabaseResultSaving(result) == ErrorCodeDB.OK)
			{
				SetButtonSaveToFalse();
				f.PushMessageController.PushSettingsToRemote();
				f.PushMessageController.PushRemoteViewData();
			}
			UpdateCurrentLabelAndHeader();
		}

		public void UpdateCurrentLabelAndHeader()
		{
			// Both values are read on the calling thread; only the control updates run through
			// prvOnUi.
			var label = mController.ModelMediatorFacade.LabelManagerController.GetCurrentTrimmedLabel();
			var result = mController.StrategyAutotestDataToGuiManager.IStrategyAutotestDataToGui.GetSigmaTestResult();
			prvOnUi(delegate
			{
				foreach (var ui in mUis)
				{
					ui.UiOptionNextLabel.Text = "Next label: " + label;
					ui.UiLabelLimit.Text = (result == null) ? string.Empty : "Limit: " + result.autotestInfoCommonManaged.limitDbData.LimitName;
				}
			});
			if (result != null)
			{
				UpdateHeader(result.autotestInfoCommonManaged.CableLabel);
			}
		}

		public void SetSaveButton(bool enabled)
		{
			prvOnUi(delegate
			{
				foreach (var ui in mUis)
				{
					ui.UiButtonSave.Enabled = enabled;
				}
			});
		}

		public void Initialize()
		{
			SetSaveButton(!mController.AutoTestOps.AutoTestOpsStatus.ResultSaved);
			SetupBeforeShow(SaveFromE.Summary);
		}

		public void SetButtonSaveToFalse()
		{
			SetSaveButton(false);
			UpdateCurrentLabelAndHeader();
		}

		public bool AutosaveProcessing()
		{
			if (mController.ModelMediatorFacade.LabelSettingData.FetchData().AutoSave)
			{
				PerformSaveResult();
			}
			// Reports the saved flag whether or not autosave ran.
			return mController.AutoTestOps.AutoTestOpsStatus.ResultSaved;
		}

		public void NotifyAutotestFinished()
		{
			// Uses the verdict from the last CreateKeyPairListMargins run, so that must already
			// have run for the current result.
			var result = mController.AutotestDisplayResults.OverallResult;
			prvOnUi(delegate
			{
				foreach (var ui in mUis)
				{
					ui.UiImagePassFail.BackColor = (result == ResultType.Pass) ? Color.LimeGreen : Color.Red;
				}
			});
		}

		public void UpdateHeader(string label)
		{
			prvOnUi(delegate
			{
				foreach (var ui in mUis)
				{
					ui.UiCurrentLabel.Text = "Label: " + label;
					ui.UiPanelHeader.BackColor = Color.LightSteelBlue;
				}
			});
		}
	}
}
