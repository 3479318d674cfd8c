/*
 * Builds the main window: a status bar, title, result list, wiremap picture, save header and a row
 * of action buttons. The constructor creates the controls. Initialize must run before any
 * callback, because ForceRefresh and the other view methods reach state through mController.
 * ForceRefresh rebuilds the title and list from the current UI state, the display results and the
 * last remote view data. Control updates are marshalled through the controller's
 * ViewMethodAutoInvokeIfNeeded.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Resco.UIElements;
using Sigma.Controller;
using Sigma.Model.Data;
using Sigma.Model.Interfaces;
using Sigma.Model.Utilities;
using Sigma.Model.ViewMind;

namespace Sigma.View
{
	public class MainForm : Form, IViewMasterView, IViewTopBar, IViewSetReferenceUpdate, IControllerTouchLensOperation, IViewToneOps, IViewAutoRefreshValueDisplay, IViewCloudButtonOps
	{
		private AbstractGenericActionController mController;
		private readonly Label mBattery = new Label { AutoSize = true, Name = "Battery" };
		private readonly Label mBluetooth = new Label { AutoSize = true, Text = "BT", Visible = false, Name = "Bluetooth" };
		private readonly Label mWifi = new Label { AutoSize = true, Text = "WiFi", Visible = false };
		private readonly Label mDateTime = new Label { AutoSize = true, Name = "DateTime" };
		private readonly Label mUnit = new Label { AutoSize = true, Name = "Unit" };
		private readonly Label mTitle = new Label { Dock = DockStyle.Top, Height = 30, Font = new Font(FontFamily.GenericSansSerif, 13f, FontStyle.Bold), Name = "Title" };
		private readonly ListBox mList = new ListBox { Dock = DockStyle.Fill, Name = "Pairs" };
		private readonly PictureBox mWiremap = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.CenterImage, Visible = false, Name = "WiremapPicture" };
		private readonly ComboBox mTestType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
		private readonly FlowLayoutPanel mButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 76 };
		private readonly AutotestSaveDataUi mSaveUi = AutotestSaveDataUi.GetContainer();
		private string mToneText = string.Empty;

		public MainForm()
		{
			Text = "Sigma";
			Size = new Size(640, 480);
			var top = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 26, BackColor = Color.LightGray };
			top.Controls.AddRange(new Control[] { mUnit, mBattery, mBluetooth, mWifi, mDateTime });
			mSaveUi.UiPanelHeader = new UIPanel { Dock = DockStyle.Top, Height = 26 };
			mSaveUi.UiCurrentLabel = new UILabel { AutoSize = true, Name = "CurrentLabel" };
			mSaveUi.UiLabelLimit = new UILabel { AutoSize = true };
			mSaveUi.UiOptionNextLabel = new OptionLabel { AutoSize = true, Enabled = false, Name = "NextLabel" };
			mSaveUi.UiImagePassFail = new UIImage { Size = new Size(20, 20) };
			mSaveUi.UiButtonSave = new UIButton { Text = "Save", Enabled = false, Name = "Save" };
			var header = new FlowLayoutPanel { Dock = DockStyle.Fill };
			header.Controls.AddRange(new Control[] { mSaveUi.UiImagePassFail, mSaveUi.UiCurrentLabel, mSaveUi.UiLabelLimit, mSaveUi.UiOptionNextLabel });
			mSaveUi.UiPanelHeader.Controls.Add(header);
			Controls.AddRange(new Control[] { mList, mWiremap, mSaveUi.UiPanelHeader, mTitle, top, mButtons });
			// The Fill controls are brought to the front so they dock last and take only the space
			// the top and bottom bars leave.
			mList.BringToFront();
			mWiremap.BringToFront();
			// Creates the handle before the form is shown, because Invoke on a control needs a
			// created handle.
			CreateHandle();
		}

		public void Initialize(AbstractGenericActionController c, IAutotestCommonSaving saving)
		{
			mController = c;
			var f = c.ModelMediatorFacade;
			var unit = f.UnitInfo.UnitTypeOnBootUp;
			// Copper maps to RearCopper when local and RemoteCopper otherwise. Fiber maps to
			// LocalFiber or RemoteFiber. Any other boot type gets LocalMpo, whether local or
			// remote.
			var initiator = (unit == UnitInfoOnBootUp.Copper) ? (f.UnitInfo.IsLocal() ? AutoTestInitiator.RearCopper : AutoTestInitiator.RemoteCopper)
				: (unit == UnitInfoOnBootUp.Fiber) ? (f.UnitInfo.IsLocal() ? AutoTestInitiator.LocalFiber : AutoTestInitiator.RemoteFiber) : AutoTestInitiator.LocalMpo;
			mUnit.Text = unit + (f.UnitInfo.IsLocal() ? " local" : " remote");
			prvButton("Autotest", () => c.AutoTestOps.PerformAutoTest(initiator));
			prvButton("Set Reference", () => c.AutoTestOps.performSetReference(true));
			if (unit == UnitInfoOnBootUp.Copper)
			{
				// Only copper units get a Wiremap button.
				prvButton("Wiremap", () => c.AutoTestOps.performWiremapFromTools());
			}
			prvButton("Tone", prvToggleTone);
			prvButton("Label", prvEditLabel);
			// Save belongs to mSaveUi, so its click handler is attached later by saving.Subscribe.
			mButtons.Controls.Add(mSaveUi.UiButtonSave);
			prvButton("Home", () => f.StateMachineController.SetCurrentState(UIStates.UISTATE_AUTOTESTREADY));
			prvButton("Exit", () => c.ControllerOps_ShutdownActionController());
			// The index comes from the numeric boot type, so the item order follows
			// UnitInfoOnBootUp's values. Each item text is parsed back with Enum.Parse, so it must
			// be a TestType name.
			mTestType.Items.AddRange(new object[] { "Copper", "fxMultimode", "MPO", "fxSinglemode" });
			mTestType.SelectedIndex = (int)unit;
			mTestType.SelectionChangeCommitted += (s, e) => prvSwitchTestType((TestType)Enum.Parse(typeof(TestType), (string)mTestType.SelectedItem));
			mButtons.Controls.Add(mTestType);
			// The parent is set first, because Subscribe and UpdateCurrentLabelAndHeader update
			// controls through it.
			saving.SetParentForm(this);
			saving.Subscribe(mSaveUi);
			saving.UpdateCurrentLabelAndHeader();
			ForceRefresh();
			RefreshDateTime();
		}

		private void prvButton(string text, DelegateVoidReturnVoidParam action)
		{
			// The name is the text without spaces, for example "SetReference".
			// InitiateAutoTestFromEvent looks up the "Autotest" button by this name.
			var b = new Button { Text = text, Name = text.Replace(" ", string.Empty), AutoSize = true };
			b.Click += (s, e) => action();
			mButtons.Controls.Add(b);
		}

		private void prvOnUi(DelegateVoidReturnVoidParam d)
		{
			mController.ViewUtilityController.ViewMethodAutoInvokeIfNeeded(d);
		}

		private void prvSwitchTestType(TestType t)
		{
			var switcher = mController.InterfaceSwitchingManager.DisplaySwitcher;
			var unit = mController.ModelMediatorFacade.UnitInfo.UnitTypeOnBootUp;
			if (switcher.CanSwitchBasedFromUnitInfoBootupType(unit, t))
			{
				switcher.Switch(DisplaySwitcherViewMind.GetTestTypeGroup(t), t);
			}
			else
			{
				mController.SigmaMessageBox.ShowMessageBoxOk(switcher.GetStringBasedFromUnitInfoAndSelectedTestType(unit, t));
				// A refused switch shows the message and puts the selector back on the boot type.
				mTestType.SelectedIndex = (int)unit;
			}
		}

		private void prvToggleTone()
		{
			var f = mController.ModelMediatorFacade;
			// Tone turns on unless the tone generator state is already current.
			var on = f.StateMachineController.GetCurrentState() != UIStates.TOOLS_TONEGEN;
			f.ToneGeneratorOps.SetToneEnableStatus(on);
			UpdateToolsToneGenGui(on);
			f.StateMachineController.SetCurrentState(on ? UIStates.TOOLS_TONEGEN : UIStates.UISTATE_AUTOTESTREADY);
		}

		private void prvEditLabel()
		{
			var store = mController.ModelMediatorFacade.LabelSettingData;
			var input = mController.ViewKeyboardInputBox.ShowMultilineKeyboard("Label", store.FetchData().CurrentLabel, false, KeyboardMode.Alphanumeric);
			// Cancelled or blank input leaves the label unchanged.
			if (input.IsDataAccepted && input.DataStringTrimmed.Length > 0)
			{
				var d = store.FetchData();
				d.CurrentLabel = input.DataStringTrimmed;
				store.PushDataToMemoryAndFile(d);
				mController.AutotestCommonSaving.UpdateCurrentLabelAndHeader();
				// Only the local unit pushes the new label settings to the remote.
				if (mController.ModelMediatorFacade.UnitInfo.IsLocal())
				{
					mController.ModelMediatorFacade.PushMessageController.PushSettingsToRemote();
				}
			}
		}

		public void ForceRefresh()
		{
			prvOnUi(delegate
			{
				var state = mController.ModelMediatorFacade.StateMachineController.GetCurrentState();
				var summary = state == UIStates.TouchLens_Summary || state == UIStates.TouchLens_CopperSingleSummary || state == UIStates.TouchLens_FiberNetworkLimit || state == UIStates.TouchLens_BackToHomeAutotestSummary;
				mWiremap.Visible = state == UIStates.UISTATE_WIREMAP;
				// The image is assigned even while it is hidden, so it is ready when the wiremap
				// state comes.
				mWiremap.Image = mController.StrategyAutotestDataToGuiManager.WiremapBitmapManager.WiremapBitmap;
				mList.Items.Clear();
				if (summary)
				{
					var d = mController.AutotestDisplayResults;
					// For example, TouchLens_FiberNetworkLimit with a failing result shows
					// "Network limits: FAIL" in red.
					mTitle.Text = ((state == UIStates.TouchLens_FiberNetworkLimit) ? "Network limits: " : "Summary: ") + d.OverallResult.ToString().ToUpper();
					mTitle.ForeColor = (d.OverallResult == ResultType.Pass) ? Color.Green : Color.Red;
					mList.Items.AddRange(d.KeyPairList.Select(p => (object)(p.Key + ":  " + p.Value)).ToArray());
				}
				else
				{
					mTitle.ForeColor = (state == UIStates.FAILURE_T_ERROR) ? Color.Red : Color.Black;
					// Any state not named here shows "Ready".
					mTitle.Text = (state == UIStates.UISTATE_AUTOTESTING) ? "Autotest running..." : (state == UIStates.UISTATE_WIREMAP) ? "Wiremap"
						: (state == UIStates.FAILURE_T_ERROR) ? "Autotest failed: timeout" : (state == UIStates.UISTATE_TONEENABLED) ? "Tone enabled by the far end"
						: (state == UIStates.TOOLS_TONEGEN) ? "Tone generator " + mToneText : "Ready";
				}
				var remote = mController.ModelMediatorFacade.RemoteViewDataTransferController.LastRemoteViewData;
				// In every state, once remote data has arrived its overview is appended below the
				// other rows.
				if (remote != null)
				{
					mList.Items.Add("Results saved at the local unit:");
					mList.Items.AddRange(remote.dataViewFieldsOverview);
				}
			});
		}

		public void Exit()
		{
			prvOnUi(Close);
		}

		public void SetBatteryLevel(int level)
		{
			prvOnUi(() => mBattery.Text = "Battery " + level + "%");
		}

		public void SetBluetoothVisibility(bool on)
		{
			prvOnUi(() => mBluetooth.Visible = on);
		}

		public void RefreshDateTime()
		{
			var f = mController.ModelMediatorFacade;
			// UtcNow is converted to local time and formatted with the format from the system
			// settings.
			prvOnUi(() => mDateTime.Text = f.SigmaDateTime.UtcNow.ToLocalTime().ToString(f.ManagedSystemSetting.FetchData().DateTimeFormat));
		}

		public void AfterSetReference(SetReferenceCompletedE s)
		{
			// Only the text before the first comma is kept, so repeated calls replace the
			// reference part rather than append to it. For example, "Copper local, reference: X"
			// becomes "Copper local, reference: Y".
			prvOnUi(() => mUnit.Text = mUnit.Text.Split(',')[0] + ", reference: " + s);
			mController.ModelMediatorFacade.StateMachineController.SetCurrentState(UIStates.UISTATE_AUTOTESTREADY);
		}

		public void InitiateAutoTestFromEvent(bool startedOnConnect)
		{
			// Clicking the button runs the same action as a manual Autotest press.
			prvOnUi(() => ((Button)mButtons.Controls["Autotest"]).PerformClick());
		}

		public void UpdateToolsToneGenGui(bool toneGenState)
		{
			// ForceRefresh shows this text in the tone generator title.
			mToneText = toneGenState ? "ON" : "OFF";
			ForceRefresh();
		}

		public void AutoRefreshDisplay()
		{
			RefreshDateTime();
			ForceRefresh();
			mController.AutotestCommonSaving.UpdateCurrentLabelAndHeader();
		}

		public void SetWifiAdhocButtonVisibility(bool visibility)
		{
			prvOnUi(() => mWifi.Visible = visibility);
		}

		public void SetBluetoothButtonVisibility(bool visibility)
		{
			SetBluetoothVisibility(visibility);
		}
	}
}
