/*
 * Drives the autotest, set-reference and far-end messaging flow between the hardware facade, the
 * model mediator and the registered views. The controller owns the shared state: injected views, a
 * per-unit ABaseControllerOps that holds the busy and ready flags, and a swappable autotest ops
 * object. ControllerOps_ActOnEvent turns hardware events into calls on that ops object: test start
 * and completion, SETREF_ outcomes, the timer-based timeout and received messages. A test runs as
 * PerformAutoTest, which clears ready and sets busy. Completion, abort or timeout then clear busy
 * and set ready again. Views and ops must be injected before events arrive, because the handlers
 * use them without null checks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Threading;

using Xport.APIs.PostProcessingModule;

using Sigma.View;
using Sigma.Model.Interfaces;
using Sigma.Model.ViewMind;
using Sigma.Model.Data;
using Sigma.Model.Utilities;
using Sigma.Model.Labeling;
using Sigma.Model.Driver;
using Sigma.Model.Mediator;
using Sigma.Model.Unmanaged;
using Sigma.Model.FiberWare;
using Sigma.Model.Copperware;
using Sigma.Model.Communications;
using Sigma.Model.Localization;

namespace Sigma.Controller
{
    /// <summary>
    /// Central controller. It also implements IViewAutoRefreshValueDisplay, so it can be refreshed
    /// like a view, and that refresh is forwarded to each view in
    /// mListIViewAutoRefreshDisplayValue. The nested classes below receive this instance and read
    /// or write its private fields directly, which C# allows for nested types.
    /// </summary>
    public class AbstractGenericActionController : IViewAutoRefreshValueDisplay
    {
        /// <summary>
        /// Injection point for the controller's private collaborators. Each Change or Set method
        /// overwrites one field of the outer instance, and each Add method appends to one of its
        /// listener lists. The setters accept null and store it. The handlers that later use those
        /// fields do not check for null, so storing null makes the matching event throw a
        /// NullReferenceException.
        /// </summary>
        public class ControllerStrategyChanger
        {
            /// <summary>
            /// The controller whose private fields these methods write; it is fixed at
            /// construction.
            /// </summary>
            private AbstractGenericActionController mAbstractController;

            public ControllerStrategyChanger(AbstractGenericActionController abstractGenericActionController)
            {
                this.mAbstractController = abstractGenericActionController;
            }

            /// <summary>
            /// Replaces the object on which AutoTest_CompletedActOnEvent calls AutosaveProcessing
            /// (in the Autotest device state) and NotifyAutotestFinished (on the summary route).
            /// </summary>
            public void ChangeAutotestEventFinishNotification(AutotestEventFinishNotification a)
            {
                this.mAbstractController.mAutotestEventFinishNotification = a;
            }

            /// <summary>
            /// Cloud-button view whose Bluetooth button follows the BLUETOOTH_CONNECTED and
            /// BLUETOOTH_DISCONNECTED events.
            /// </summary>
            public void SetIViewCloudButtonOps(IViewCloudButtonOps i)
            {
                this.mAbstractController.mIViewCloudButtonOps =i;
            }

            /// <summary>
            /// Tone view that disableToneIfEnabled updates when a far-end tone stops while the
            /// tools tone-generator screen is shown.
            /// </summary>
            public void SetIViewToneOps(IViewToneOps i)
            {
                this.mAbstractController.mIViewToneOps = i;
            }

            /// <summary>
            /// Adds a header listener for setAutotestHeaders. Null is ignored, and List.Contains
            /// blocks duplicates, so a view registered twice still has one entry and is updated
            /// once per label.
            /// </summary>
            public void AddAutotestUpdateHeaders(IViewAutotestUpdateHeaders v)
            {
                if ((null != v) && (!this.mAbstractController.mIViewAutotestUpdateHeaders.Contains(v)))
                {
                    this.mAbstractController.mIViewAutotestUpdateHeaders.Add(v);
                }
            }

            public void ChangeMessageBoxView(IViewMessageBox v)
            {
                this.mAbstractController.mIViewMessageBox = v;
            }

            /// <summary>
            /// The top bar is used by ViewOpsV1 for the battery, Bluetooth and clock.
            /// ABaseControllerOps.Initialize reads the battery through it, so this must be set
            /// before Initialize runs.
            /// </summary>
            public void ChangeTopBarView(IViewTopBar v)
            {
                this.mAbstractController.mIViewTopBar = v;
            }

            /// <summary>
            /// The master view is used by MasterView_ForceRefresh and receives Exit as the last
            /// step of shutdown.
            /// </summary>
            public void ChangeMasterView(IViewMasterView v)
            {
                this.mAbstractController.mIViewMasterView = v;
            }

            public void ChangeViewLearnNvp(IViewLearnViewNvp v)
            {
                this.mAbstractController.mIViewLearnViewNvp = v;
            }

            public void ChangeViewInspectionProbe(IViewInspectionProbe v)
            {
                this.mAbstractController.mIViewInspectionProbe = v;
            }

            public void ChangeViewPowerMeter(IViewPowerMeterUpdate v)
            {
                this.mAbstractController.mIViewPowerMeter = v;
            }

            /// <summary>
            /// Switches to MPO behaviour. It installs new MPO autotest ops and replaces the
            /// hardware facade's Common object with a new FiberWareMPO, and the two change together
            /// because the ops call Common for tests, results and calibration. The timeout handler
            /// is a separate field set through AutotestTimeoutController, so this call does not
            /// change which object receives TimeoutFailureHandler on TIMER_TICK.
            /// </summary>
            public void ChangeMPOAutotestOps()
            {
                mAbstractController.mIAutoTestOps = new MPOAutotestControllerOps(this.mAbstractController);
                mAbstractController.ModelMediatorFacade.DalrovoFacade.Common = new FiberWareMPO();
            }

            /// <summary>
            /// Fiber counterpart of ChangeMPOAutotestOps. It installs fiber autotest ops together
            /// with a new FiberWareFx as the Common facade, and it also leaves the separately held
            /// timeout handler unchanged.
            /// </summary>
            public void ChangeFiberAutotestOps()
            {
                mAbstractController.mIAutoTestOps = new FiberAutotestControllerOps(this.mAbstractController);
                mAbstractController.ModelMediatorFacade.DalrovoFacade.Common = new FiberWareFx();
            }

            public void ChangeViewMPOReference(IViewMPOReferenceUpdate v)
            {
                this.mAbstractController.mIViewMPOReferenceUpdate = v;
            }

            /// <summary>
            /// Receives AfterSetReference from the copper and fiber set-reference completion
            /// handlers.
            /// </summary>
            public void ChangeViewSetReferenceUpdate(IViewSetReferenceUpdate v)
            {
                this.mAbstractController.mIViewSetReferenceUpdate = v;
            }

            /// <summary>
            /// The touch-lens controller is asked to start a test by the AUTOTEST_STARTED handlers
            /// in ABaseAutotestControllerOps.
            /// </summary>
            public void ChangeTouchLensOperation(IControllerTouchLensOperation c)
            {
                this.mAbstractController.mIControllerTouchLensOperation = c;
            }

            /// <summary>
            /// Installs one communication object both in the mediator facade and in its
            /// PushMessageController. Received messages are read through SigmaComms, so incoming
            /// and pushed messages then use the same link.
            /// </summary>
            public void ChangeSigmaCommunication(ISigmaComm c)
            {
                this.mAbstractController.ModelMediatorFacade.SigmaComms = c;
                this.mAbstractController.ModelMediatorFacade.PushMessageController.SetISigmaComm(c);
            }

            /// <summary>
            /// Registers an autotest button that
            /// setResultToSavedAndCloseKeyboardAndSetAllAutotestButtonSaveToFalse resets after a
            /// save. Null and duplicate registrations are skipped.
            /// </summary>
            public void AddIViewTestButton(IViewAutoTestButton t)
            {
                if ((null != t) && !mAbstractController.mListIViewAutoTestButton.Contains(t))
                {
                    mAbstractController.mListIViewAutoTestButton.Add(t);
                }
            }

            /// <summary>
            /// Registers a view for RefreshViews_ForceRefresh. Registering the controller itself
            /// here would make AutoRefreshDisplay call itself without end, because the controller's
            /// own AutoRefreshDisplay walks this same list.
            /// </summary>
            public void AddAutoRefreshViews(IViewAutoRefreshValueDisplay v)
            {
                if ((null != v) && !mAbstractController.mListIViewAutoRefreshDisplayValue.Contains(v))
                {
                    mAbstractController.mListIViewAutoRefreshDisplayValue.Add(v);
                }
            }

            /// <summary>
            /// Registers a view for RefreshViews_ForceRefreshData. That list is refreshed after
            /// REMOTE_VIEW_DATA messages, while the settings part of a PUSH_ATION message refreshes
            /// only the value list.
            /// </summary>
            public void AddAutoRefreshViewData(IViewAutoRefreshValueDisplay v)
            {
                if ((null != v) && !mAbstractController.mListIViewAutoRefreshDisplayData.Contains(v))
                {
                    mAbstractController.mListIViewAutoRefreshDisplayData.Add(v);
                }
            }
        }

        /// <summary>
        /// Adapter from IViewOps to the top bar view. ViewOps creates a new instance on each
        /// access, and it holds only the controller reference.
        /// </summary>
        public class ViewOpsV1 : IViewOps
        {
            private AbstractGenericActionController controller;

            public ViewOpsV1(AbstractGenericActionController a)
            {
                this.controller = a;
            }

            /// <summary>
            /// Takes a fresh dual-device snapshot from the Common facade and shows the near
            /// device's power status. It is called from Initialize and on BATTERY_LEVEL_CHANGED,
            /// and it needs ChangeTopBarView to have run first.
            /// </summary>
            public void SetViewBatteryReading()
            {
                DualDeviceInfoManaged d = controller.ModelMediatorFacade.DalrovoFacade.Common.GetManagedDualDeviceInfo();
                controller.mIViewTopBar.SetBatteryLevel(d.NearDeviceInfo.powerStatus);
            }   

            public void SetBluetoothVisibility(bool on)
            {
                controller.mIViewTopBar.SetBluetoothVisibility(on);
            }

            public void HeaderDateTimeRefresh()
            {
                controller.mIViewTopBar.RefreshDateTime();
            }
        }

        /// <summary>
        /// Shared autotest workflow for copper, fiber and MPO. The base class runs the common
        /// sequences (start, completion, abort, timeout and set reference). It calls abstract hooks
        /// for what differs: the display group, which hardware test to run, how settings are
        /// marshalled and how results are built. Each subclass constructor must call
        /// protConstructorInit, which sets the controller reference and the status data that every
        /// other member reads.
        /// </summary>
        public abstract class ABaseAutotestControllerOps : IAutoTestControllerOps, IAutotestTimeoutController
        {
            protected AbstractGenericActionController mAbstractController;
            /// <summary>
            /// Holds the two flags exposed through AutoTestOpsStatus. ResultSaved true means no
            /// result is waiting to be saved; TimedOut records that the last test hit the tick
            /// limit.
            /// </summary>
            protected AutotestStatusData mAutoTestStatusData;
            /// <summary>
            /// Records which source asked for the current test; protGetTestTypeOnPerformAutotest
            /// maps it to a hardware test type. PerformAutoTest resets it to UnKnown once the test
            /// has been started.
            /// </summary>
            private AutoTestInitiator mAutoTestInitiator;
            /// <summary>
            /// Serializes the settings pushes made through this ops instance. A new ops object
            /// installed by the strategy changer gets its own lock, so pushes from old and new
            /// instances are not serialized against each other.
            /// </summary>
            private readonly object lockObj = new object();

            public abstract void ActOnAutotestStartedEvent();
            public abstract void protPushManagedTestSettingsToTestSettingsUnmanaged();
            public abstract SigmaTestResult PrepareAndGetSigmaTestResultFromTestResults(TestType test_type);
            public abstract void setReferenceCompleted(SetReferenceCompletedE s);
            public abstract void performWiremapFromTools();

            protected abstract bool protHasWiremap();
            protected abstract void protInterfaceSwitch();
            protected abstract AutoTestType protGetTestTypeOnPerformAutotest();
            protected abstract void protPerformSetReferenceIfLocal(Boolean performCalib, DualDeviceInfoManaged d);

            /// <summary>
            /// Runs the subclass marshalling inside a delegate handed to
            /// ThreadPoolHelper.StaticStartJoin. The delegate holds lockObj, so two overlapping
            /// pushes on this instance do not interleave their writes. Callers such as
            /// performWiremapFromTools and the set-reference paths call it just before starting the
            /// hardware work that uses the pushed settings.
            /// </summary>
            public void PushManagedTestSettingsToTestSettingsUnmanaged()
            {
                DelegateVoidReturnVoidParam threadStart =
                    delegate
                    {
                        lock(lockObj)
                        {
                            TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("PushManagedTestSettingsToTestSettingsUnmanaged before");
                            this.protPushManagedTestSettingsToTestSettingsUnmanaged();
                            TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("PushManagedTestSettingsToTestSettingsUnmanaged after");
                        }
                    };
                ThreadPoolHelper.StaticStartJoin(threadStart);
            }

            /// <summary>
            /// Must be the first call in every subclass constructor. Starting with ResultSaved true
            /// means no unsaved result exists yet, so a remote label arriving in a PUSH_ATION
            /// message is not saved against an empty result.
            /// </summary>
            protected void protConstructorInit(AbstractGenericActionController a)
            {
                this.mAbstractController = a;
                this.mAutoTestStatusData = AutotestStatusData.GetContainer();
                SetResultToAlreadySaved();
                this.mAutoTestStatusData.TimedOut = false;
            }

            /// <summary>
            /// Copies the two flags into the container from AutotestStatusData.GetContainer and
            /// returns that container rather than mAutoTestStatusData, so callers read the values
            /// without holding the internal object.
            /// </summary>
            public AutotestStatusData AutoTestOpsStatus
            {
                get
                {
                    AutotestStatusData a = AutotestStatusData.GetContainer();
                    a.ResultSaved = this.mAutoTestStatusData.ResultSaved;
                    a.TimedOut = this.mAutoTestStatusData.TimedOut;
                    return a;
                }
            }

            /// <summary>
            /// ResultSaved true marks the current result as done with.
            /// prvProcessReceivedSigmaMessage saves a pushed label only while this flag is false.
            /// </summary>
            public void SetResultToAlreadySaved()
            {
                this.mAutoTestStatusData.ResultSaved = true;
            }

            /// <summary>
            /// Marks a new result as pending save. This happens when a test starts, when a wiremap
            /// is started from the tools menu and when a test completes.
            /// </summary>
            public void SetResultToUnSaved()
            {
                this.mAutoTestStatusData.ResultSaved = false;
            }

            /// <summary>
            /// Discarding only marks the result as saved. The result object stays where it is, but
            /// the label and save paths that check ResultSaved then leave it alone.
            /// </summary>
            public void DiscardTestResult()
            {
                this.SetResultToAlreadySaved();
            }

            /// <summary>
            /// Unwinds a running or starting test after a hardware error, reversing
            /// PerformAutoTest. Busy is cleared and ready restored, so a new PerformAutoTest is
            /// accepted. The talkset is turned back on, and the cloud link paused by
            /// PerformAutoTest is resumed. UIStates.INVALID leaves the UI state unchanged.
            /// bStopAutotest false skips StopAutotest; the controller uses that for
            /// RQuickTestFiberAdapterSerialMismatch.
            /// </summary>
            public void abortCurrentAutoTestDueToError(UIStates uiState, bool bStopAutotest)
            {
                this.mAbstractController.ViewKeyboardInputBox.CloseKeyBoardInput();
                this.DiscardTestResult();
                this.mAbstractController.ControllerOps.SetBusyAtAutoTestFlag(false);
                this.mAbstractController.ControllerOps.SetControllerReadyState(true);
                if (bStopAutotest)
                {
                    this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.StopAutotest();
                }
                if (uiState != UIStates.INVALID)
                {
                    this.mAbstractController.ModelMediatorFacade.StateMachineController.SetCurrentState(uiState, true);
                }
                // Returning to NoneSelected stops TIMER_TICK from counting toward the timeout. A
                // later TEST_COMPLETE then reaches the NoneSelected case of the completion switch,
                // which does not autosave.
                this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.DeviceState = DeviceState.NoneSelected;
                this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.SetTalksetState(true);
                this.mAbstractController.ModelMediatorFacade.ComplexCloudController.CommInterface.ResumeComm();
            }

            protected void setTimeoutFlag()
            {
                this.mAutoTestStatusData.TimedOut = true;
            }

            public AutoTestInitiator AutoTestInitiatorVar
            {
                get
                {
                    return this.mAutoTestInitiator;
                }
                set
                {
                    this.mAutoTestInitiator = value;
                }
            }

            /// <summary>
            /// Stores the initiator and then runs the common start. This is the way to choose a
            /// test type, because the parameterless overload resets the initiator to UnKnown after
            /// starting.
            /// </summary>
            public void PerformAutoTest(AutoTestInitiator a)
            {
                this.AutoTestInitiatorVar = a;
                this.PerformAutoTest();
            }

            /// <summary>
            /// Called by the controller after AUTOTEST_TIMEOUT consecutive qualifying ticks. It
            /// lights the red LED, shows FAILURE_T_ERROR, releases the busy flag, talkset and ready
            /// flag, returns the device to NoneSelected and sets TimedOut last. ResultSaved stays
            /// false, as PerformAutoTest left it.
            /// </summary>
            public void TimeoutFailureHandler()
            {
                this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.TurnOnTouchButtonLed(WireXpertLedEnum.RED_LED);
                this.mAbstractController.ModelMediatorFacade.StateMachineController.SetCurrentState(UIStates.FAILURE_T_ERROR, true);
                this.mAbstractController.mIControllerOps.SetBusyAtAutoTestFlag(false);
                this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.SetTalksetState(true);
                this.mAbstractController.ControllerOps.SetControllerReadyState(true);
                this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.DeviceState = DeviceState.NoneSelected;

                this.setTimeoutFlag();
            }

            /// <summary>
            /// Requests an asynchronous close of the message box and pumps pending window messages
            /// with Application.DoEvents so the close can be processed. It then blocks the calling
            /// thread for 400 ms with Thread.Sleep before closing the keyboard.
            /// </summary>
            private void closeMessageBoxAndKeyboardWithDelay()
            {
                this.mAbstractController.ModelMediatorFacade.SigmaMessageBox.CloseAsync();
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(400);
                this.mAbstractController.ViewKeyboardInputBox.CloseKeyBoardInput();
            }

            /// <summary>
            /// Copper reaction to AUTOTEST_STARTED. When the controller is not busy, it sets the
            /// device to Autotest, drops the earlier result, lights the red LED and asks the
            /// touch-lens controller to start, then closes the message box and keyboard. A local
            /// unit that is already busy ignores the event. A remote unit that is busy runs the
            /// far-end copper test initiated by the local unit instead.
            /// </summary>
            protected void ActOnAutotestStartedEventCopper(Boolean processRemote)
            {
                Boolean boolStartAutotestOnConnect = mAbstractController.ModelMediatorFacade.ManagedTestSetting.FetchData().TestSettingsCu.StartAutoTestOnConnect;
                Boolean bIsLocal = mAbstractController.mIsLocal;
                DebuggerFactory.DefaultDebugger.WriteLine("inside ActOnAutotestStartedEventCopper");
                if (bIsLocal)
                {
                    DebuggerFactory.DefaultDebugger.WriteLine("inside isLocal");
                    if (!this.mAbstractController.ControllerOps.ControllerBusyAtAutotest())
                    {
                        DebuggerFactory.DefaultDebugger.WriteLine("mAbstractController.ControllerOps.ControllerBusyAtAutotest() == false");
                        this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.DeviceState = DeviceState.Autotest;
                        this.mAbstractController.AutoTestOps.DiscardTestResult();
                        this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.TurnOnTouchButtonLed(WireXpertLedEnum.RED_LED);

                        // The two branches differ only in the argument, which equals
                        // StartAutoTestOnConnect, so a local start passes the start-on-connect
                        // setting through.
                        if (boolStartAutotestOnConnect)
                        {
                            DebuggerFactory.DefaultDebugger.WriteLine("autotest on connect TRUE");
                            mAbstractController.mIControllerTouchLensOperation.InitiateAutoTestFromEvent(true);
                        }
                        else
                        {
                            DebuggerFactory.DefaultDebugger.WriteLine("autotest on connect FALSE");
                            mAbstractController.mIControllerTouchLensOperation.InitiateAutoTestFromEvent(false);
                        }
                        closeMessageBoxAndKeyboardWithDelay();
                    }
                }
                else
                {
                    DebuggerFactory.DefaultDebugger.WriteLine("Remote Autotest Started");
                    if (!this.mAbstractController.ControllerOps.ControllerBusyAtAutotest())
                    {
                        this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.DeviceState = DeviceState.Autotest;
                        this.mAbstractController.AutoTestOps.DiscardTestResult();
                        this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.TurnOnTouchButtonLed(WireXpertLedEnum.RED_LED);
                        this.mAbstractController.mIControllerTouchLensOperation.InitiateAutoTestFromEvent(false);
                        DebuggerFactory.DefaultDebugger.WriteLine("Remote: InitiateAutoTestFromEvent");
                        closeMessageBoxAndKeyboardWithDelay();
                    }
                    else
                    {
                        DebuggerFactory.DefaultDebugger.WriteLine("Remote: AutoTestType.PerformRemoteCopperAutotestFarEndModeInitiatedByLocal");
                        this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.PerformTest(AutoTestType.PerformRemoteCopperAutotestFarEndModeInitiatedByLocal);
                    }
                }
            }

            /// <summary>
            /// Fiber and MPO reaction to AUTOTEST_STARTED. The start goes ahead when
            /// start-on-connect (read from TestSettingsCu) is enabled, even if the controller is
            /// busy, or whenever the controller is idle. In that case the message box and keyboard
            /// are closed before the result is discarded and the touch-lens start is requested.
            /// Otherwise, only a remote unit called with processRemote true runs the slice-and-dice
            /// fiber test directly.
            /// </summary>
            public void ActOnAutotestStartedEventFiber(Boolean processRemote)
            {
                Boolean boolStartAutotestOnConnect = mAbstractController.ModelMediatorFacade.ManagedTestSetting.FetchData().TestSettingsCu.StartAutoTestOnConnect;
                Boolean bIsLocal = mAbstractController.mIsLocal;

                if ((boolStartAutotestOnConnect) || (!this.mAbstractController.ControllerOps.ControllerBusyAtAutotest()))
                {
                this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.DeviceState = DeviceState.Autotest;
                closeMessageBoxAndKeyboardWithDelay();
                this.mAbstractController.AutoTestOps.DiscardTestResult();
                this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.TurnOnTouchButtonLed(WireXpertLedEnum.RED_LED);
                this.mAbstractController.mIControllerTouchLensOperation.InitiateAutoTestFromEvent(false);
                }
                else if (processRemote && !bIsLocal)
                {
                    this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.DeviceState = DeviceState.Autotest;
                    closeMessageBoxAndKeyboardWithDelay();
                    this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.PerformTest(AutoTestType.PerformFiberAutotestSliceAndDice);
                }
            }

            /// <summary>
            /// Handles TEST_COMPLETE. It builds the result for the unit and probe type, validates
            /// it for labeling, plays the pass or fail tone and autosaves if the device was in
            /// Autotest. It then routes to the wiremap page, the summary page or the
            /// file-based-and-saved case, and finally releases the talkset, busy and ready flags.
            /// Any other outcome throws a plain Exception before the release steps, leaving busy
            /// set and ready cleared.
            /// </summary>
            public void AutoTest_CompletedActOnEvent()
            {
                // ctr only numbers successive timing log entries.
                int ctr = 0;
                SigmaTestResult sigmaTestResult = null;
                // The unit type comes from boot, not from the ops object, and it picks the
                // TestType argument. A copper unit passes NE. A fiber unit passes FX for a fiber
                // probe and F_X5 for an MPO probe. A fiber unit with neither probe leaves
                // sigmaTestResult null, and that null goes to the labeling validation.
                Boolean bTestIsCopper = (mAbstractController.ModelMediatorFacade.UnitInfo.UnitTypeOnBootUp == UnitInfoOnBootUp.Copper);
                TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("AutoTest_CompletedActOnEvent start");
                if (bTestIsCopper)
                {
                    sigmaTestResult = this.mAbstractController.AutoTestOps.PrepareAndGetSigmaTestResultFromTestResults(TestType.NE);
                }
                else
                {
                    if (this.mAbstractController.ModelMediatorFacade.DalrovoFacade.ProbeWrapper.IsFiberProbe())
                    {
                        sigmaTestResult = this.mAbstractController.AutoTestOps.PrepareAndGetSigmaTestResultFromTestResults(TestType.FX);
                    }
                    else if (this.mAbstractController.ModelMediatorFacade.DalrovoFacade.ProbeWrapper.IsMPOProbe())
                    {
                        sigmaTestResult = this.mAbstractController.AutoTestOps.PrepareAndGetSigmaTestResultFromTestResults(TestType.F_X5);
                    }
                }
                TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("AutoTest_CompletedActOnEvent end");
                // Marks the new result as pending, so remote label messages are saved against it.
                this.mAbstractController.AutoTestOps.SetResultToUnSaved();

                TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("AutoTest_CompletedActOnEvent " + (ctr++).ToString());

                // Rebuilt from TestViewMind.TestType, which
                // PrepareAndGetSigmaTestResultFromTestResults has just set to the chosen test
                // type. The validator therefore matches this result rather than the type chosen at
                // construction.
                this.mAbstractController.LabelingValidation = LabelingValidationFactory.GetLabelingValidation(
                    this.mAbstractController.ModelMediatorFacade.TestViewMind.TestType);

                TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("AutoTest_CompletedActOnEvent " + (ctr++).ToString());

                DebuggerFactory.DefaultDebugger.WriteLine(
                    this.mAbstractController.ModelMediatorFacade.TestViewMind.TestType.ToString());

                // mind carries the overall verdict and the routing flags (wiremap page, summary
                // page, file-based) that are used below.
                AutoTestUiMindData mind = this.mAbstractController.LabelingValidation.GetValidationAfterAutotest(sigmaTestResult);

                TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("AutoTest_CompletedActOnEvent " + (ctr++).ToString());

                // DeviceState must be read here, before it is reset to NoneSelected at the end of
                // this method.
                DeviceState devState = this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.DeviceState;
                ResultType a = mind.overallResult;


                Boolean saved = false;
                // Only ResultType.Pass plays the pass tone; every other verdict plays the fail
                // tone.
                this.mAbstractController.ModelMediatorFacade.AudioController.PlayAudio(
                    (a == ResultType.Pass) ? "\\ResidentFlash2\\Voice\\tone_autotest_pass.wav" : "\\ResidentFlash2\\Voice\\tone_autotest_fail.wav");

                TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("PrepareAndGetSigmaTestResultFromTestResults " + (ctr++).ToString());


                // Only the Autotest state turns the LED green and runs the autosave. A wiremap
                // started from tools only closes the message box, and the remaining states do
                // nothing here.
                switch (devState)
                {
                    case DeviceState.Autotest:

                    TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("DeviceState.Autotest " + (ctr++).ToString());

                    this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.TurnOnTouchButtonLed(WireXpertLedEnum.GREEN_LED);

                    // saved is read further down, where a file-based result that was autosaved is
                    // the one route that ends without a results page.
                    saved = this.mAbstractController.mAutotestEventFinishNotification.AutosaveProcessing();
                    TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("DeviceState.Autotest" + (ctr++).ToString());
                    break;

                    case DeviceState.Wiremap:
                    this.mAbstractController.ModelMediatorFacade.SigmaMessageBox.CloseAsync();
                    break;

                    case DeviceState.NoneSelected:
                    break;

                    case DeviceState.SetReference:
                    break;

                    case DeviceState.Survey:
                    break;

                    default:
                    break;
                }

                // Of the three ops classes here, only copper returns true from protHasWiremap, so
                // only copper can land here. The wiremap strategy is selected, the bitmap is built
                // from the result, and then the UI moves to the wiremap state, in that order.
                if ((protHasWiremap() == true) && (mind.subMindCopperData.shouldgoToWiremapPage))
                {

                    TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("protHasWiremapLog" + (ctr++).ToString());
                    DebuggerFactory.DefaultDebugger.WriteLine("Show Wiremap");

                    TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("protHasWiremapLog" + (ctr++).ToString());

                    // The length unit from the system settings is passed to the bitmap builder
                    // along with the result.
                    LengthUnit lengthUnit = mAbstractController.ModelMediatorFacade.ManagedSystemSetting.FetchData().LengthMetricUnit;

                    this.mAbstractController.StrategyAutotestDataToGuiManager.ChangeStrategy(AutotestMenuStrategyE.WIREMAP);

                    TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("protHasWiremapLog" + (ctr++).ToString());
                    this.mAbstractController.StrategyAutotestDataToGuiManager.WiremapBitmapManager.CreateBitMapAndAssignToMembers(sigmaTestResult, lengthUnit);
                    TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("protHasWiremapLog" + (ctr++).ToString());
                    this.mAbstractController.ModelMediatorFacade.StateMachineController.SetCurrentState(UIStates.UISTATE_WIREMAP);
                }
                else if (mind.shouldgoToSummaryResult)
                {
                    // Summary route. The saving state is initialized before the display is
                    // prepared with true, and the finish notification is sent last.
                    DebuggerFactory.DefaultDebugger.WriteLine("Go To Summary Result");
                    mind.strategy = AutotestMenuStrategyE.SUMMARY_PAGE;
                    TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("mind.shouldgoToSummaryResultLog" + (ctr++).ToString());
                    mAbstractController.AutotestCommonSaving.Initialize();
                    mAbstractController.AutoTestDataDisplayOps.ChangeBehaviorAndPrepareViewAndProcessTestResult(mind, true);
                    TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("mind.shouldgoToSummaryResultLog" + (ctr++).ToString());
                    this.mAbstractController.mAutotestEventFinishNotification.NotifyAutotestFinished();
                    TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("mind.shouldgoToSummaryResultLog" + (ctr++).ToString());
                }
                else
                {
                    // With neither page to show, only a file-based result that was saved is
                    // accepted. Any other combination throws here, before the release steps below.
                    DebuggerFactory.DefaultDebugger.WriteLine("Ln414");
                    if ((mind.isFileBased == true) && (saved == true))
                        DebuggerFactory.DefaultDebugger.WriteLine("mind.isFileBased && saved");
                    else
                        throw new Exception();
                }
                // The release steps follow the abort order: talkset on, busy cleared, ready
                // restored and device state back to NoneSelected. Setting ready to true is what
                // lets the next PerformAutoTest run.
                this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.SetTalksetState(true);
                TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("AutoTest_CompletedActOnEvent" + (ctr++).ToString());
                this.mAbstractController.ControllerOps.SetBusyAtAutoTestFlag(false);
                TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("AutoTest_CompletedActOnEvent" + (ctr++).ToString());
                this.mAbstractController.ControllerOps.SetControllerReadyState(true);
                this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.DeviceState = DeviceState.NoneSelected;
                TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("AutoTest_CompletedActOnEvent" + (ctr++).ToString());
                // Closes the message box from a pool thread after a delay, so this handler returns
                // without waiting for it.
                ThreadPoolHelper.StaticStart(closeMessageBoxWithDelay);
            }

            /// <summary>
            /// Runs on a pool thread and blocks that thread for 500 ms before requesting the close.
            /// </summary>
            private void closeMessageBoxWithDelay()
            {
                System.Threading.Thread.Sleep(500);
                this.mAbstractController.ModelMediatorFacade.SigmaMessageBox.CloseAsync();
            }

            /// <summary>
            /// Starts a test if the controller is ready. isControllerReady starts false, so some
            /// caller must set it true before the first test. After that, a second call while a
            /// test runs returns silently, because ready is cleared below. The display is switched
            /// and prepared before the hardware test starts, and busy and UISTATE_AUTOTESTING are
            /// set after the test has started.
            /// </summary>
            public void PerformAutoTest()
            {
                ABaseControllerOps controllerOps;
                
                int ctr = 0;

                controllerOps = mAbstractController.ControllerOps;

                if (!controllerOps.IsControllerReady())
                    return;

                TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("PerformAutoTest " + (ctr++).ToString());

                // Ready is cleared before any of the steps below. If
                // protGetTestTypeOnPerformAutotest throws for an unlisted initiator, ready stays
                // false and DeviceState stays Autotest.
                controllerOps.SetControllerReadyState(false);
                mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.DeviceState = DeviceState.Autotest;

                TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("PerformAutoTest " + (ctr++).ToString());

                protInterfaceSwitch();

                TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("PerformAutoTest " + (ctr++).ToString());

                
                // The summary page is prepared with false before the test, using a new mind
                // container in which only the strategy is set.
                AutoTestUiMindData mind = AutoTestUiMindData.GetContainer();
                mind.strategy = AutotestMenuStrategyE.SUMMARY_PAGE;
                mAbstractController.AutoTestDataDisplayOps.ChangeBehaviorAndPrepareViewAndProcessTestResult(
                    mind, false);

                TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("PerformAutoTest " + (ctr++).ToString());

                // Marks a new result as pending and clears the timeout flag, so AutoTestOpsStatus
                // reflects this run.
                SetResultToUnSaved();
                mAutoTestStatusData.TimedOut = false;

                SynelorError err = SynelorError.NoProblemoSennor;

                TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("PerformAutoTest " + (ctr++).ToString());

                AutoTestType testType = protGetTestTypeOnPerformAutotest();

                TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("PerformAutoTest " + (ctr++).ToString());

                // The cloud link is paused for the duration of the test;
                // abortCurrentAutoTestDueToError resumes it.
                mAbstractController.ModelMediatorFacade.ComplexCloudController.CommInterface.PauseComm();



                // The delegate captures testType and ctr, and stores the return value of
                // PerformTest in err.
                DelegateVoidReturnVoidParam threadStart =
                    delegate()
                    {
                        DebuggerFactory.DefaultDebugger.WriteLine("Perform Autotest: " + testType.ToString());

                        err = mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.PerformTest(testType);
                        TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("PerformAutoTest " + (ctr++).ToString());
                    };
                // Only PerformMpoIl is started on a pool thread without waiting. Every other type
                // runs PerformTest on the calling thread, so the lines below run only after
                // PerformTest returns.
                if (testType == AutoTestType.PerformMpoIl)
                {
                    ThreadPoolHelper.StaticStart(threadStart);
                }
                else
                {
                    threadStart();
                }

                // Because the initiator goes back to UnKnown, calling the parameterless
                // PerformAutoTest again without a new initiator reaches the default case of every
                // subclass mapping and throws.
                this.AutoTestInitiatorVar = AutoTestInitiator.UnKnown;
                // TIMER_TICK counts toward the timeout only while this flag is true and
                // DeviceState is Autotest.
                controllerOps.SetBusyAtAutoTestFlag(true);
                mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.SetTalksetState(false);
                DebuggerFactory.DefaultDebugger.WriteLine("AutoTest Started");
                this.mAbstractController.ModelMediatorFacade.StateMachineController.SetCurrentState(UIStates.UISTATE_AUTOTESTING, true);
            }

            /// <summary>
            /// Ends a set reference: busy off, talkset on if requested, ready on, the result
            /// discarded and the device back to NoneSelected. It is the counterpart of
            /// protSetRefInProgressFlagSetting; the MPO ops pass false to both, so the talkset
            /// stays as it was.
            /// </summary>
            protected void protCommonProcedureOnSetRefCompleted(bool runSetTalksetState)
            {
                this.mAbstractController.mIControllerOps.SetBusyAtAutoTestFlag(false);
                if (runSetTalksetState == true)
                {
                    this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.SetTalksetState(true);
                }
                this.mAbstractController.ControllerOps.SetControllerReadyState(true);
                this.mAbstractController.AutoTestOps.DiscardTestResult();
                this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.DeviceState = DeviceState.NoneSelected;
            }

            /// <summary>
            /// Marks a set reference as running. Busy on and ready off make PerformAutoTest return
            /// without starting, and they make the AUTOTEST_STARTED handlers treat the controller
            /// as busy.
            /// </summary>
            protected void protSetRefInProgressFlagSetting(bool runSetTalksetState)
            {

                this.mAbstractController.mIControllerOps.SetBusyAtAutoTestFlag(true);
                if (runSetTalksetState == true)
                {
                    this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.SetTalksetState(false);
                }
                this.mAbstractController.ControllerOps.SetControllerReadyState(false);
            }

            /// <summary>
            /// A local unit reads the live dual-device info and lets the subclass decide what to
            /// do. A remote unit only shows the in-progress message and starts nothing. The local
            /// check uses UnitInfo.IsLocal(), not the mIsLocal value given to the controller's
            /// constructor.
            /// </summary>
            public void performSetReference(Boolean performCalib)
            {
                Boolean bIsLocal = this.mAbstractController.ModelMediatorFacade.UnitInfo.IsLocal();
                if (bIsLocal)
                {
                    DualDeviceInfoManaged d = this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.GetManagedDualDeviceInfo();
                    this.protPerformSetReferenceIfLocal(performCalib, d);
                }
                else
                {
                    this.mAbstractController.ModelMediatorFacade.SigmaMessageBox.ShowModalMode(
                        this.mAbstractController.ModelMediatorFacade.LanguageMgrController.GetString(LanguageKey.StSetReferenceInProgressLoc)
                        );
                }
            }

        }

        /// <summary>
        /// Copper autotest ops. It uses the NETWORK display group, marshals copper settings,
        /// supports wiremap, and checks the far-end adapter before a set reference.
        /// </summary>
        public class CopperAutotestControllerOps : ABaseAutotestControllerOps
        {
            public CopperAutotestControllerOps(AbstractGenericActionController a)
            {
                protConstructorInit(a);
            }

            public override void ActOnAutotestStartedEvent()
            {
                this.ActOnAutotestStartedEventCopper(true);
            }

            /// <summary>
            /// Settings are pushed before DeviceState becomes Wiremap, and the result is marked
            /// pending before ToolsWiremap starts. In the Wiremap state,
            /// AutoTest_CompletedActOnEvent only closes the message box and does not autosave.
            /// </summary>
            public override void performWiremapFromTools()
            {
                this.mAbstractController.AutoTestOps.PushManagedTestSettingsToTestSettingsUnmanaged();
                this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.DeviceState = DeviceState.Wiremap;
                this.mAbstractController.AutoTestOps.SetResultToUnSaved();
                this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Copperware.ToolsWiremap();
            }


            /// <summary>
            /// Copies the managed copper settings into the CopperTestSettings structure taken from
            /// the marshaller, then disposes the marshaller. Each bool option becomes byte 1 or 0.
            /// The test mode (ManualFlexMode), the configuration (BNCMode) and nCrossOverType 1 are
            /// fixed values, not settings.
            /// </summary>
            public override void protPushManagedTestSettingsToTestSettingsUnmanaged()
            {
                ConsolidatedSettings cse = this.mAbstractController.ModelMediatorFacade.ManagedTestSetting.FetchData();
                UnmanagedDataMarshaller<CopperTestSettings> umc = new UnmanagedDataMarshaller<CopperTestSettings>(
                    true, UnmanageDataMarshallerTypeE.CopperTestSettingsMarshalling
                    );
                byte imp = cse.TestSettingsCu.cableDbData.impedance;

                CopperTestSettings cts = umc.GetStructure();
                cts.testMode = AutotestMode.ManualFlexMode;
                cts.iNVP = cse.TestSettingsCu.cableDbData.NVP;
                cts.testConfiguration = TestConfiguration.BNCMode;
                cts.testOption.bMarginalPassEnabled = (cse.TestSettingsCu.MarginalPassFailEnabled) ? (byte)1 : (byte)0;
                cts.testOption.b3dbRuleEnabled = (cse.TestSettingsCu.ThreeDbRuleEnabled) ? (byte)1 : (byte)0;
                cts.testOption.bLocatorEnabled = (cse.TestSettingsCu.LocatorEnabled) ? (byte)1 : (byte)0;
                cts.testOption.bACwiremapEnabled = (cse.TestSettingsCu.ACWiremapEnabled) ? (byte)1 : (byte)0;
                cts.testOption.bSavePhaseData = (cse.TestSettingsCu.SavePhaseDataEnabled) ? (byte)1 : (byte)0;
                cts.testOption.bWiremapTestEnabled = (cse.TestSettingsCu.WiremapEnabled) ? (byte)1 : (byte)0;
                cts.testOption.bSingleEndedTestEnabled = (cse.TestSettingsCu.SingleEndedTestEnabled) ? (byte)1 : (byte)0;

                //Cable Info
                cts.cableInfo.cableGrade = cse.TestSettingsCu.cableDbData.PerformanceGrade;
                cts.cableInfo.cableImpedance = imp;
                cts.cableInfo.cableType = cse.TestSettingsCu.cableDbData.CableType;
                cts.testOption.bDirectAttachEnabled = (cse.TestSettingsCu.DirectAttachEnabled) ? (byte)1 : (byte)0;
                // The crossover byte is 1 only for Crossover_2Pair; every other CrossOverE value
                // gives 0.
                cts.testOption.bCrossOverTestEnabled = (cse.TestSettingsCu.Crossover == CrossOverE.Crossover_2Pair) ? (byte)1 : (byte)0;
                cts.testOption.nCrossOverType = 1;
                String chCablePairs = cse.TestSettingsCu.cableDbData.PairComb;
                // StringHelper writes the pair-combination string into the fixed chCablePairs byte
                // array.
                StringHelper.SendStringToByteArray(cts.cableInfo.chCablePairs, chCablePairs);

                //Connector Info
                cts.connectorInfo.connectorGrade = cse.TestSettingsCu.connectorDbData.PerformanceGrade;
                cts.connectorInfo.connectorType = cse.TestSettingsCu.connectorDbData.ConnectorType;

                umc.Dispose();
            }

            /// <summary>
            /// Builds the copper result. It assembles the common test info (label, hierarchy, site,
            /// operator, limits, cable and connector), converts the hardware result with it,
            /// attaches a deep copy of the info, applies the copper rules and stores the result as
            /// the Local result in TestResultsContainer. It also sets TestViewMind.TestType, which
            /// the completion handler reads next to choose the labeling validator.
            /// </summary>
            public override SigmaTestResult PrepareAndGetSigmaTestResultFromTestResults(TestType test_type)
            {
                // ctr starts at 100 for these log entries, while the caller's counter starts at 0.
                int ctr = 100;
                TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("inside PrepareAndGetSigmaTestResultFromTestResults" + (ctr++).ToString());
                IDeepClone cloner = IDeepClonerFactory.GetDefaultDeepCloner();
                ConsolidatedSettings cse = this.mAbstractController.ModelMediatorFacade.ManagedTestSetting.FetchData();
                AutoTestInfoCommonManaged autoTestInfoManaged = AutoTestInfoCommonManaged.GetEmptyContainer();
                ProjectSettingsData ps = this.mAbstractController.ModelMediatorFacade.ProjectSettings.FetchData();
                TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("inside PrepareAndGetSigmaTestResultFromTestResults" + (ctr++).ToString());
                String pairComb;

                this.mAbstractController.ModelMediatorFacade.TestViewMind.TestType = test_type;
                pairComb = cse.TestSettingsCu.cableDbData.PairComb;

                // The info's testType is NE whatever test_type was passed in.
                autoTestInfoManaged.testType = TestType.NE;
                TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("inside PrepareAndGetSigmaTestResultFromTestResults" + (ctr++).ToString());
                // A local unit takes the label from its own label manager. A remote unit uses the
                // label stored in its managed test settings, which PUSH_ATION settings messages
                // overwrite. Only the local path sets cableHierarchy.
                if (this.mAbstractController.mIsLocal)
                {
                    autoTestInfoManaged.CableLabel = this.mAbstractController.ModelMediatorFacade.LabelManagerController.GetCurrentTrimmedLabel();
                    var lsd = this.mAbstractController.ModelMediatorFacade.LabelSettingData.FetchData();
                    // With file-based labeling, the hierarchy is looked up for the current label
                    // under the list's hierarchy filter; otherwise the default hierarchy from
                    // DefaultDataStorageProvider is used.
                    if (lsd.IsFileBasedLabeling())
                    {
                        FileBasedLabelListDoneData q = this.mAbstractController.ModelMediatorFacade.LabelManagerController.GetFilebasedListDoneData();
                        IDbHierarchyExtractor hre = DbHierarchyExtractorFactory.GetDefaultDbHierarchyExtractor();
                        CableHierarchy ch = hre.GetCableHierarchy(q.HierarchyFilter, autoTestInfoManaged.CableLabel);
                        autoTestInfoManaged.cableHierarchy = ch;
                    }
                    else
                    {
                        autoTestInfoManaged.cableHierarchy = DefaultDataStorageProvider.Factory_GetCableHierarchy();
                    }
                }
                else
                {
                    autoTestInfoManaged.CableLabel = this.mAbstractController.ModelMediatorFacade.ManagedTestSetting.FetchData().AutoTestInfoManaged.CableLabel;
                }
                TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("inside PrepareAndGetSigmaTestResultFromTestResults" + (ctr++).ToString());
                autoTestInfoManaged.siteData = ps.SiteData;
                autoTestInfoManaged.chOperator = ps.Operator;
                autoTestInfoManaged.limitDbData = cse.TestSettingsCu.limitDbData;
                autoTestInfoManaged.cableDbData = cse.TestSettingsCu.cableDbData;
                autoTestInfoManaged.connectorDbData = cse.TestSettingsCu.connectorDbData;
                // The license name and the recertified flag are fixed strings rather than values
                // from settings.
                autoTestInfoManaged.chLicenseName = "Lic";
                autoTestInfoManaged.chRecertified = "N";
                autoTestInfoManaged.cablePairing = cse.TestSettingsCu.CablePairingType;
                SigmaTestResult result = SigmaTestResult.GetEmptyContainerCu();

                TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("getCuTestResultsFullManagedFromUnmanagedTestResult 1");
                // Calls the controller's private converter, which this class can reach because it
                // is nested. The converter casts the hardware result to CopperTestResultFull.
                result.cuTestResultFullManaged = this.mAbstractController.getCuTestResultsFullManagedFromUnmanagedTestResult(autoTestInfoManaged);
                TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("getCuTestResultsFullManagedFromUnmanagedTestResult 2");
                
                // The dual-device info is taken from the converted result. The info is then
                // deep-copied, so later changes to autoTestInfoManaged do not reach the stored
                // result.
                autoTestInfoManaged.dualDeviceInfoManaged = result.cuTestResultFullManaged.Dual_Device_Info;
                result.autotestInfoCommonManaged = cloner.DeepClone<AutoTestInfoCommonManaged>(autoTestInfoManaged);

                TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("inside PrepareAndGetSigmaTestResultFromTestResults" + (ctr++).ToString());
                SigmaTestResultUtilityCopper.UpdateCopperRulesFromAutoTest(result);
                // Locator peaks are computed from the result only on a local unit.
                if (mAbstractController.mIsLocal)
                {
                    mAbstractController.ModelMediatorFacade.LocatorViewMind.LocatorPeakFromData(result);
                }
                TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("inside PrepareAndGetSigmaTestResultFromTestResults" + (ctr++).ToString());
                this.mAbstractController.ModelMediatorFacade.TestResultsContainer.SetTestResult(TestResultContainerOriginE.Local, result);
                TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("inside PrepareAndGetSigmaTestResultFromTestResults" + (ctr++).ToString());

                return result;
            }

            /// <summary>
            /// Puts the display into the NETWORK group before the test starts.
            /// </summary>
            protected override void protInterfaceSwitch()
            {
                this.mAbstractController.InterfaceSwitchingManager.DisplaySwitcher.Switch(TestTypeGroup.NETWORK);
            }

            /// <summary>
            /// Maps RearCopper to the copper autotest, LocalUltrasound to the ultrasound locator
            /// and RemoteCopper to far-end mode. Any other initiator, including UnKnown, throws.
            /// </summary>
            protected override AutoTestType protGetTestTypeOnPerformAutotest()
            {
                AutoTestType _testType = AutoTestType.PerformTestFullEnd2End;
                switch (this.AutoTestInitiatorVar)
                {
                    case AutoTestInitiator.RearCopper:
                    _testType = AutoTestType.PerformCopperAutoTest;
                    break;

                    case AutoTestInitiator.LocalUltrasound:
                    _testType = AutoTestType.PerformUltrasoundAutotestLocator;
                    break;

                    case AutoTestInitiator.RemoteCopper:
                    _testType = AutoTestType.PerformAutotestFarEndMode;
                    break;

                    default: 
                    throw new Exception("Autotest must not happen");
                }
                return _testType;
            }

            /// <summary>
            /// A set reference is allowed only when the far end reports WiremapMode; otherwise the
            /// incorrect-adapter message is shown and no flag or state changes. When allowed, the
            /// in-progress box, the busy and not-ready flags and the SetReference state are set
            /// first, and settings are pushed before PerformCalibration(LOCAL_ONLY). With
            /// performCalib false, the flags and state are still set but no calibration is started.
            /// </summary>
            protected override void protPerformSetReferenceIfLocal(Boolean performCalib, DualDeviceInfoManaged d)
            {
                
                if (d.farEndDeviceState == FarEndDeviceState.WiremapMode)
                {
                    this.mAbstractController.ModelMediatorFacade.SigmaMessageBox.ShowModalMode(
                       this.mAbstractController.ModelMediatorFacade.LanguageMgrController.GetString(LanguageKey.StSetReferenceInProgressLoc)
                       );
                    this.protSetRefInProgressFlagSetting(true);
                    this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.DeviceState = DeviceState.SetReference;
                    if (performCalib)
                    {
                        this.PushManagedTestSettingsToTestSettingsUnmanaged();
                        this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.PerformCalibration(CalDirection.LOCAL_ONLY);
                    }
                }
                else
                {
                    this.mAbstractController.ModelMediatorFacade.SigmaMessageBox.ShowMessageBoxOk(
                        this.mAbstractController.ModelMediatorFacade.LanguageMgrController.GetString(LanguageKey.IncorrectAdapterLoc)
                        );
                }

            }

            /// <summary>
            /// Shows a success box for SuccessfulSetReference and closes the message box for the
            /// listed failure, abort and calibrated outcomes; values not listed change nothing at
            /// this step. In every case the view is then told the outcome, and busy, talkset, ready
            /// and device state are restored.
            /// </summary>
            public override void setReferenceCompleted(SetReferenceCompletedE s)
            {
                switch (s)
                {
                    case SetReferenceCompletedE.SuccessfulSetReference:
                        this.mAbstractController.ModelMediatorFacade.SigmaMessageBox.ShowMessageBoxOk(
                                this.mAbstractController.ModelMediatorFacade.LanguageMgrController.GetString(
                                LanguageKey.SetReferenceSucceededLoc)
                                );
                        break;

                    case SetReferenceCompletedE.UnsuccessfulSetReferenceWithoutCalib:
                    case SetReferenceCompletedE.UnsuccessfulSetReferenceWithoutCalibFromLocal:
                        this.mAbstractController.ModelMediatorFacade.SigmaMessageBox.CloseAsync();
                        break;
                    case SetReferenceCompletedE.UnsuccessfulSetReferenceWithCalib:
                        this.mAbstractController.ModelMediatorFacade.SigmaMessageBox.CloseAsync();
                        break;
                    case SetReferenceCompletedE.SuccessfulSetReferenceWithCalib:
                        this.mAbstractController.ModelMediatorFacade.SigmaMessageBox.CloseAsync();
                        break;
                    case SetReferenceCompletedE.SetReferenceAbortedWithCalib:
                        this.mAbstractController.ModelMediatorFacade.SigmaMessageBox.CloseAsync();
                        break;
                }

                this.mAbstractController.mIViewSetReferenceUpdate.AfterSetReference(s);
                this.protCommonProcedureOnSetRefCompleted(true);
            }

            /// <summary>
            /// Enables the wiremap route in AutoTest_CompletedActOnEvent for copper units.
            /// </summary>
            protected override bool protHasWiremap()
            {
                return true;
            }

        }

        /// <summary>
        /// Fiber autotest ops. It uses the FIBER display group, marshals fiber settings with losses
        /// converted to short integers, builds fiber or inspection-probe results, and records the
        /// date of each calibrated set reference.
        /// </summary>
        public class FiberAutotestControllerOps : ABaseAutotestControllerOps
        {

            public FiberAutotestControllerOps(AbstractGenericActionController a)
            {
                protConstructorInit(a);
            }

            public override void ActOnAutotestStartedEvent()
            {
                this.ActOnAutotestStartedEventFiber(false);
            }

            /// <summary>
            /// Fiber units have no wiremap from tools, so this call does nothing.
            /// </summary>
            public override void performWiremapFromTools() { }

            /// <summary>
            /// Fills FiberTestSettings from the managed fiber settings and disposes the marshaller.
            /// Losses go through ConversionUtility rounding with 100 and are narrowed by a (short)
            /// cast, which in C#'s default unchecked context keeps only the low 16 bits of a value
            /// out of range. The limit name is copied as ASCII, and the limit block is then
            /// adjusted for the near probe's type.
            /// </summary>
            public override void protPushManagedTestSettingsToTestSettingsUnmanaged()
            {
                
                ConsolidatedSettings cse = this.mAbstractController.ModelMediatorFacade.ManagedTestSetting.FetchData();
                UnmanagedDataMarshaller<FiberTestSettings> umf = new UnmanagedDataMarshaller<FiberTestSettings>(
                    true, UnmanageDataMarshallerTypeE.FiberTestSettings
                    );

                FiberTestSettings fr = umf.GetStructure();

                fr.fNVP = cse.TestSettingsFx.fiber_cable.RefractiveIndex;
                // Bidirectional is 1 only for TestMethod.Bi, and loopback is 1 only when rxConfig
                // is RxMethod.Remote.
                fr.fiberTestModeBiDirectional = (cse.TestSettingsFx.testMethod == TestMethod.Bi) ? (byte)1 : (byte)0;
                fr.fiberTestModeLoopBack = (cse.TestSettingsFx.rxConfig == RxMethod.Remote) ? (byte)1 : (byte)0;
                fr.fiberTestParameters = cse.TestSettingsFx.fiberTestParameters;

                // jumperNumbers is taken from the calibration-method setting.
                fr.jumperNumbers = cse.TestSettingsFx.calibMethod;
                fr.connectorSpliceData.nSplices = cse.TestSettingsFx.fiber_limit_data.NumSplices;
                fr.connectorSpliceData.lossPerSplice = (short)(
                    ConversionUtility.RoundFloatToInt(cse.TestSettingsFx.fiber_limit_data.LossPerSplice, 100)
                    );
                fr.connectorSpliceData.nConnectors = cse.TestSettingsFx.fiber_limit_data.NumConnectors;
                fr.connectorSpliceData.lossPerConnector = (short)(
                    ConversionUtility.RoundFloatToInt(cse.TestSettingsFx.fiber_limit_data.LossPerConnector, 100)
                    );
                fr.fiberLimit.lengthLimit = cse.TestSettingsFx.length_limit;
                fr.fiberLimit.linkValidationActive = (cse.TestSettingsFx.IsLinkValidation) ? (byte)1 : (byte)0;
                // The multimode and single-mode link-validation slots receive the same
                // wavelength-1 and wavelength-2 loss values.
                fr.fiberLimit.linkValidationLimitLambda1MM = (short)
                    ConversionUtility.RoundFloatToInt(cse.TestSettingsFx.link_validation.loss_wavelength1, 100);
                fr.fiberLimit.linkValidationLimitLambda1SM = (short)
                    ConversionUtility.RoundFloatToInt(cse.TestSettingsFx.link_validation.loss_wavelength1, 100);
                fr.fiberLimit.linkValidationLimitLambda2MM = (short)
                    ConversionUtility.RoundFloatToInt(cse.TestSettingsFx.link_validation.loss_wavelength2, 100);
                fr.fiberLimit.linkValidationLimitLambda2SM = (short)
                    ConversionUtility.RoundFloatToInt(cse.TestSettingsFx.link_validation.loss_wavelength2, 100);
                // lossLengthTestsActive is the inverse of linkValidationActive, so exactly one of
                // the two is 1.
                fr.fiberLimit.lossLengthTestsActive = (cse.TestSettingsFx.IsLinkValidation) ? (byte)0 : (byte)1;
                // The per-km loss limits use RoundDecimalToInt. Loss1 and Loss2 each fill both the
                // multimode and the single-mode slot.
                fr.fiberLimit.lossPerKmLimitLambda1MM = (short)
                    ConversionUtility.RoundDecimalToInt(cse.TestSettingsFx.fiber_limit_data.Loss1, 100);
                fr.fiberLimit.lossPerKmLimitLambda2MM = (short)
                    ConversionUtility.RoundDecimalToInt(cse.TestSettingsFx.fiber_limit_data.Loss2, 100);
                fr.fiberLimit.lossPerKmLimitLambda1SM = (short)
                    ConversionUtility.RoundDecimalToInt(cse.TestSettingsFx.fiber_limit_data.Loss1, 100);
                fr.fiberLimit.lossPerKmLimitLambda2SM = (short)
                    ConversionUtility.RoundDecimalToInt(cse.TestSettingsFx.fiber_limit_data.Loss2, 100);

                // Encoding.ASCII.GetBytes throws on a null name. Array.CopyTo throws if the bytes
                // do not fit in chLimitType from index 0, and a shorter name leaves the rest of
                // the array unchanged.
                System.Text.Encoding.ASCII.GetBytes(cse.TestSettingsFx.fiber_limit_data.Name).CopyTo(fr.GUIsettings.chLimitType, 0);

                // fiberLimit is passed by ref, so ChangeFiberTestLimit can change it in place from
                // the near probe's type and the limit name.
                FiberLimitOpsFactory.DefaultFiberLimitOps.ChangeFiberTestLimit(
                    ref fr.fiberLimit, this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.GetManagedDualDeviceInfo().NearDeviceInfo.probeInfo.probeType, 
                    cse.TestSettingsFx.fiber_limit_data.Name);

                umf.Dispose();
            }

            /// <summary>
            /// Builds the fiber result. It fills the common info from settings and the live device
            /// info, and converts either the hardware result or the inspection-probe result. It
            /// then overrides limit names where needed, writes the test configuration and
            /// wavelengths, and rewrites the per-network limit flags. Finally it stores the result,
            /// with a deep copy of the info, as the Local result.
            /// </summary>
            public override SigmaTestResult PrepareAndGetSigmaTestResultFromTestResults(TestType test_type)
            {
                IDeepClone cloner = IDeepClonerFactory.GetDefaultDeepCloner();
                ConsolidatedSettings cse = this.mAbstractController.ModelMediatorFacade.ManagedTestSetting.FetchData();
                AutoTestInfoCommonManaged autoTestInfoManaged = AutoTestInfoCommonManaged.GetEmptyContainer();
                DualDeviceInfoManaged ddm = this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.GetManagedDualDeviceInfo();
                ProjectSettingsData ps = this.mAbstractController.ModelMediatorFacade.ProjectSettings.FetchData();
                // isSM selects the single-mode wavelength pair further down.
                Boolean isSM = this.mAbstractController.ModelMediatorFacade.DalrovoFacade.ProbeWrapper.IsFiberSMProbe();

                this.mAbstractController.ModelMediatorFacade.TestViewMind.TestType = test_type;
                
                // Example: a single-mode probe with test_type FX gives FX_S. A test_type of F_IL
                // or IP always replaces the probe-based choice.
                autoTestInfoManaged.testType = (FiberDictionary.IsMMProbe(ddm.NearDeviceInfo.probeInfo.probeType)) ? TestType.FX : TestType.FX_S;
                autoTestInfoManaged.testType = (test_type == TestType.F_IL) ? test_type : autoTestInfoManaged.testType;
                autoTestInfoManaged.testType = (test_type == TestType.IP) ? test_type : autoTestInfoManaged.testType;
                
                if (this.mAbstractController.mIsLocal)
                {
                    autoTestInfoManaged.CableLabel = this.mAbstractController.ModelMediatorFacade.LabelManagerController.GetCurrentTrimmedLabel();
                }
                else
                {
                    autoTestInfoManaged.CableLabel =
                        this.mAbstractController.ModelMediatorFacade.ManagedTestSetting.FetchData().AutoTestInfoManaged.CableLabel;
                }
                autoTestInfoManaged.siteData = ps.SiteData;
                autoTestInfoManaged.chOperator = ps.Operator;
                autoTestInfoManaged.chLicenseName = "Lic";
                autoTestInfoManaged.chRecertified = "N";
                
                DualDeviceInfoManaged ddim = this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.GetManagedDualDeviceInfo();
                // Deep copy of the live dual-device info, so the stored result keeps the values
                // read at this point.
                autoTestInfoManaged.dualDeviceInfoManaged = cloner.DeepClone<DualDeviceInfoManaged>(ddim);
                TestSettingsDataFx tsdfx = cse.TestSettingsFx;
                // The cable hierarchy comes from the saved AutoTestInfoManaged in settings, not
                // from the label manager as it does on copper.
                autoTestInfoManaged.cableHierarchy = cse.AutoTestInfoManaged.cableHierarchy;
                // The limit name and standard are both "Link Validation" only when link validation
                // is on and the limit name enables the length-limit UI; otherwise both are the
                // fiber limit name. The IP and network-limit branches below may replace them
                // again.
                autoTestInfoManaged.limitDbData = 
                    new LimitDbData(
                        (tsdfx.IsLinkValidation && FiberLimitOpsFactory.DefaultFiberLimitOps.EnableLengthLimitUi(cse.TestSettingsFx.fiber_limit_data.Name)) ? 
                        "Link Validation" : tsdfx.fiber_limit_data.Name, 
                        (tsdfx.IsLinkValidation && FiberLimitOpsFactory.DefaultFiberLimitOps.EnableLengthLimitUi(cse.TestSettingsFx.fiber_limit_data.Name)) ? 
                        "Link Validation" : tsdfx.fiber_limit_data.Name, false);

                autoTestInfoManaged.cableDbData = CableDbData.GetContainer();
                autoTestInfoManaged.cableDbData.Name = tsdfx.fiber_cable.Name;
                autoTestInfoManaged.cableDbData.Manufacturer = tsdfx.fiber_cable.Manufacturer;
                autoTestInfoManaged.cableDbData.CableType = (tsdfx.fiber_cable.CableType == FiberCableType.MultiMode) ?
                    CableConnectorType.MultiModeFiber : CableConnectorType.SingleModeFiber;
                TestLimitGrade g = TestLimitGrade.PassFailLimits;
                // Maps the cable grade to a TestLimitGrade. Grades not listed keep PassFailLimits,
                // and OM3p maps to Multimode_550m_OM5.
                switch (tsdfx.fiber_cable.PerformanceGrade)
                {
                    case FiberCableGradeType.Noetest: 
                    g = TestLimitGrade.PassFailLimits;
                    break;

                    case FiberCableGradeType.OM1:     
                    g = TestLimitGrade.Multimode_62_1_OM1;
                    break;

                    case FiberCableGradeType.OM2:     
                    g = TestLimitGrade.Multimode_50_OM2;
                    break;

                    case FiberCableGradeType.OM3:     
                    g = TestLimitGrade.Multimode_300m_OM3;
                    break;

                    case FiberCableGradeType.OM4:     
                    g = TestLimitGrade.Multimode_400m_OM4;
                    break;

                    case FiberCableGradeType.OM3p:    
                    g = TestLimitGrade.Multimode_550m_OM5;
                    break;

                    case FiberCableGradeType.PureSM:  
                    g = TestLimitGrade.Singlemode_PureSilica;
                    break;

                    case FiberCableGradeType.OS1:     
                    g = TestLimitGrade.Singlemode_OSx_OS1;
                    break;

                    case FiberCableGradeType.OS2:     
                    g = TestLimitGrade.Singlemode_OSx_OS2;
                    break;
                }
                autoTestInfoManaged.cableDbData.PerformanceGrade = g;

                // The connector data has an empty name and manufacturer and reuses the cable
                // grade.
                autoTestInfoManaged.connectorDbData = ConnectorDbData.GetContainer();
                autoTestInfoManaged.connectorDbData.Name = "";
                autoTestInfoManaged.connectorDbData.Manufacturer = "";
                autoTestInfoManaged.connectorDbData.PerformanceGrade = g;

                SigmaTestResult result = SigmaTestResult.GetEmptyContainerFx();
                
                // FX and F_IL take the converted fiber result. Otherwise, if TestViewMind.TestType
                // (just set to test_type) is IP, the inspection-probe result is taken and the
                // inspection profile becomes the limit name and standard. Any other type leaves
                // fxTestResultFullManaged as GetEmptyContainerFx supplied it.
                if ((test_type == TestType.FX) || (test_type == TestType.F_IL))
                {
                    result.fxTestResultFullManaged = getTestResultsFullManagedFromUnmanagedTestResult();
                }
                else if (this.mAbstractController.ModelMediatorFacade.TestViewMind.TestType == TestType.IP)
                {
                    result.ipTestResultFullManaged = getInspectionProbeTestResultsFullManagedFromUnmanagedTestResult();
                    autoTestInfoManaged.limitDbData.LimitName = tsdfx.inspection_profile;
                    autoTestInfoManaged.limitDbData.LimitStd = tsdfx.inspection_profile;
                }
                
                // When bit 0 of the result's fiberTestParameters is set, the limit name and
                // standard become "Network Limits". This check runs after the IP override, so it
                // wins when both apply.
                if ((result.fxTestResultFullManaged.fiber_test_result_summary.fiberTestParameters & 0x0001) != 0)
                {
                    autoTestInfoManaged.limitDbData.LimitName = "Network Limits";
                    autoTestInfoManaged.limitDbData.LimitStd = "Network Limits";
                }

                // Copies the settings used for this test into the result's configuration block.
                FiberTestResultConfigurationManaged rc = result.fxTestResultFullManaged.fiber_test_result_configuration;
                rc.calibMethod = tsdfx.calibMethod.ToString();
                rc.testMethod = tsdfx.testMethod;
                rc.rxConfig = tsdfx.rxConfig;
                // DateTime.ToString() with no arguments formats with the current culture, so the
                // stored text follows the device's culture settings.
                rc.setRefDate = tsdfx.setRefDate.ToString();
                rc.splice = cse.TestSettingsFx.fiber_limit_data.NumSplices;
                rc.connectors = cse.TestSettingsFx.fiber_limit_data.NumConnectors;
                // Losses use the same RoundFloatToInt conversion with 100 and the same cast as the
                // settings push, so the stored values match the values that were sent.
                rc.connectorLoss = (short)ConversionUtility.RoundFloatToInt(cse.TestSettingsFx.fiber_limit_data.LossPerConnector, 100);
                rc.splice = cse.TestSettingsFx.fiber_limit_data.NumSplices;
                rc.spliceLoss = (short)ConversionUtility.RoundFloatToInt(cse.TestSettingsFx.fiber_limit_data.LossPerSplice, 100);
                // An IL test records only the wavelength the power meter is set to, and the other
                // slot stays 0. Example: a multimode probe set to e850nm gives wavelength1 = 850
                // and wavelength2 = 0; a single-mode probe with any other setting gives 0 and
                // 1550. Other test types record both wavelengths of the probe's pair.
                if (test_type == TestType.F_IL)
                {
                    WavelengthType w = mAbstractController.ModelMediatorFacade.PowerMeterOps.getWavelengthType();
                    rc.wavelength1 = 0;
                    rc.wavelength2 = 0;
                    if (!isSM)
                    {
                        if (w == WavelengthType.e850nm)
                        {
                            rc.wavelength1 = 850;
                        }
                        else
                        {
                            rc.wavelength2 = 1300;
                        }
                    }
                    else
                    {
                        if (w == WavelengthType.e850nm)
                        {
                            rc.wavelength1 = 1310;
                        }
                        else
                        {
                            rc.wavelength2 = 1550;
                        }
                    }
                }
                else
                {
                    if (!isSM)
                    {
                        rc.wavelength1 = 850;
                        rc.wavelength2 = 1300;
                    }
                    else
                    {
                        rc.wavelength1 = 1310;
                        rc.wavelength2 = 1550;
                    }
                }
                // Walks each network result. The saved limit index at position q must equal the
                // index the result carries, or a plain Exception is thrown, and the saved arrays
                // must have at least as many entries as there are results. limitIdx is then reused
                // as an active flag, 1 or 0, taken from lstIsLimitActive.
                Int32 numAllNetworks = result.fxTestResultFullManaged.fiber_test_result_Detail.Results.Count;

                Boolean isAtLeastOneNetworkLimitActive = false;
                for (Int32 q=0; q < numAllNetworks; q++)
                {
                    FiberNetworkResultsManaged fn = result.fxTestResultFullManaged.fiber_test_result_Detail.Results[q];

                    if (cse.TestSettingsFx.fiberLimitSaved.fiber_network_limit_idx[q] != fn.limitIdx)
                        throw new Exception();

                    fn.limit_name = StringHelper.SafeTrimmer(cse.TestSettingsFx.fiberLimitSaved.fiber_network_limit[q]);
                    
                    if (cse.TestSettingsFx.fiberLimitSaved.lstIsLimitActive[q])
                    {
                        fn.limitIdx = 1;
                        isAtLeastOneNetworkLimitActive = true;
                    }
                    else{
                        fn.limitIdx = 0;
                    }
                }
                
                // enableNetworkActive is 1 when any network limit is active. It is 0 when none is
                // active or when the result list is empty.
                result.fxTestResultFullManaged.fiber_test_result_summary.enableNetworkActive = 
                    (isAtLeastOneNetworkLimitActive) ? (byte)1 : (byte)0;

                // The info is cloned only at this point, after every limit-name override, so the
                // copy holds the final names.
                result.autotestInfoCommonManaged = cloner.DeepClone<AutoTestInfoCommonManaged>(autoTestInfoManaged);
                this.mAbstractController.ModelMediatorFacade.TestResultsContainer.SetTestResult(
                    TestResultContainerOriginE.Local, result);
                return result;
            }

            /// <summary>
            /// Casts the result returned by GetUnmanagedFullTestResults to FiberTier1TestResult,
            /// which throws if the hardware layer holds another type. It then converts the result,
            /// passing whether this unit is local.
            /// </summary>
            private FiberTestResultManaged getTestResultsFullManagedFromUnmanagedTestResult()
            {
                FiberTier1TestResult unmanagedRaw = (FiberTier1TestResult)this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.GetUnmanagedFullTestResults();
                FiberTestResultManaged result = SigmaTestResultUtilityFiber.UnmanagedTestResultToManagedTestResults(
                    unmanagedRaw, this.mAbstractController.mIsLocal);
                return result;
            }

            /// <summary>
            /// Inspection-probe results come from InspectionProbeOps rather than from the Common
            /// hardware facade.
            /// </summary>
            private InspectionProbeTestResultManaged getInspectionProbeTestResultsFullManagedFromUnmanagedTestResult()
            {
                InspectionProbeTestResult unmanagedRaw = mAbstractController.ModelMediatorFacade.InspectionProbeOps.getInspectionProbeTestResult();
                InspectionProbeTestResultManaged result = SigmaTestResultsUtilityIP.UnmanagedTestResultToManagedTestResults(
                    unmanagedRaw);
                return result;
            }

            protected override void protInterfaceSwitch()
            {
                this.mAbstractController.InterfaceSwitchingManager.DisplaySwitcher.Switch(TestTypeGroup.FIBER);
            }

            /// <summary>
            /// Maps LocalFiber to slice-and-dice, IL to fiber IL, LocalUltrasound to the locator,
            /// RemoteFiber to far-end mode, PC to fiber PC and IP to overlay capture. Any other
            /// initiator throws.
            /// </summary>
            protected override AutoTestType protGetTestTypeOnPerformAutotest()
            {
                AutoTestType _testType = AutoTestType.PerformTestFullEnd2End;
                switch (this.AutoTestInitiatorVar)
                {
                    case AutoTestInitiator.LocalFiber:
                        _testType = AutoTestType.PerformFiberAutotestSliceAndDice;
                        break;

                    case AutoTestInitiator.IL:
                        _testType =AutoTestType.PerformFiberIL;
                        break;

                    case AutoTestInitiator.LocalUltrasound:
                        _testType = AutoTestType.PerformUltrasoundAutotestLocator;
                        break;

                    case AutoTestInitiator.RemoteFiber:
                        _testType = AutoTestType.PerformAutotestFarEndMode;
                        break;

                    case AutoTestInitiator.PC:
                        _testType = AutoTestType.PerformFiberPC;
                        break;

                    case AutoTestInitiator.IP:
                        _testType = AutoTestType.PerformInspectionProbeOverlayCapture;
                        break;

                    default: 
                        throw new Exception("Autotest must not happen");
                }
                return _testType;
            }

            /// <summary>
            /// Unlike the copper version, no adapter check is made, so the in-progress box, the
            /// flags and the SetReference state are always set. With calibration, the current time
            /// is saved as setRefDate and written to memory and file, then settings are pushed,
            /// then PerformCalibration(LOCAL) runs. PrepareAndGetSigmaTestResultFromTestResults
            /// later copies that date into each result.
            /// </summary>
            protected override void protPerformSetReferenceIfLocal(Boolean performCalib, DualDeviceInfoManaged d)
            {
                this.mAbstractController.ModelMediatorFacade.SigmaMessageBox.ShowModalMode(
                                this.mAbstractController.ModelMediatorFacade.LanguageMgrController.GetString(LanguageKey.StSetReferenceInProgressLoc)
                                );
                this.protSetRefInProgressFlagSetting(true);
                this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.DeviceState = DeviceState.SetReference;
                if (performCalib)
                {
                    ConsolidatedSettings cse = this.mAbstractController.ModelMediatorFacade.ManagedTestSetting.FetchData();
                    cse.TestSettingsFx.setRefDate = System.DateTime.Now;
                    this.mAbstractController.ModelMediatorFacade.ManagedTestSetting.PushDataToMemoryAndFile(cse);
                    this.PushManagedTestSettingsToTestSettingsUnmanaged();
                    this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.PerformCalibration(CalDirection.LOCAL);
                }
            }

            /// <summary>
            /// Pushes settings to the unmanaged side first, then reports the outcome. Success and
            /// the two jumper cases show an OK box, and unlisted outcomes show nothing. In every
            /// case the view is told the outcome and the flags are reset afterwards.
            /// </summary>
            public override void setReferenceCompleted(SetReferenceCompletedE s)
            {
                this.PushManagedTestSettingsToTestSettingsUnmanaged();
                switch (s)
                {
                    // Both failure cases show a modal failure box from a newly created thread
                    // while this thread requests CloseAsync(2000).
                    case SetReferenceCompletedE.SetReferenceFailed_Itself:
                        DelegateVoidReturnVoidParam t1 =
                        delegate()
                        {
                            this.mAbstractController.ModelMediatorFacade.SigmaMessageBox.ShowModalMode(
                                this.mAbstractController.ModelMediatorFacade.LanguageMgrController.GetString(LanguageKey.StFailedLoc)
                                );
                        };
                        ThreadHelper.CreateThread(t1, true).Start();
                        this.mAbstractController.ModelMediatorFacade.SigmaMessageBox.CloseAsync(2000);
                        break;

                    case SetReferenceCompletedE.SetReferenceSucceeded:
                        this.mAbstractController.ModelMediatorFacade.SigmaMessageBox.ShowMessageBoxOk(
                                this.mAbstractController.ModelMediatorFacade.LanguageMgrController.GetString(
                                LanguageKey.StSetReferenceSuccessLoc)
                                );
                        break;

                    case SetReferenceCompletedE.SetReferenceFailed_Remote:
                        DelegateVoidReturnVoidParam t2 =
                        delegate()
                        {
                            this.mAbstractController.ModelMediatorFacade.SigmaMessageBox.ShowModalMode(
                                this.mAbstractController.ModelMediatorFacade.LanguageMgrController.GetString(LanguageKey.StFailedLoc)
                                );
                        };
                        ThreadHelper.CreateThread(t2, true).Start();
                        this.mAbstractController.ModelMediatorFacade.SigmaMessageBox.CloseAsync(2000);
                        break;

                    case SetReferenceCompletedE.JumperIsOpenOnRemote:
                        this.mAbstractController.ModelMediatorFacade.SigmaMessageBox.ShowMessageBoxOk(
                            this.mAbstractController.ModelMediatorFacade.LanguageMgrController.GetString(LanguageKey.StCheckJumperLoc)
                            );
                        break;
                    case SetReferenceCompletedE.JumperIsOpenOnLocal:
                        this.mAbstractController.ModelMediatorFacade.SigmaMessageBox.ShowMessageBoxOk(
                            this.mAbstractController.ModelMediatorFacade.LanguageMgrController.GetString(LanguageKey.StPowerMeterSanityReadingLowLoc)
                            );
                        break;

                }

                this.mAbstractController.mIViewSetReferenceUpdate.AfterSetReference(s);
                this.protCommonProcedureOnSetRefCompleted(true);
            }

            /// <summary>
            /// Fiber units have no wiremap route after a test completes.
            /// </summary>
            protected override bool protHasWiremap()
            {
                return false;
            }
        }

        /// <summary>
        /// MPO autotest ops. It uses the MPO display group and a single test type, sets loss-limit
        /// and polarity settings, builds MPO or inspection-probe results, and runs a set reference
        /// that either calibrates or maps fibers.
        /// </summary>
        public class MPOAutotestControllerOps : ABaseAutotestControllerOps
        {

            public MPOAutotestControllerOps(AbstractGenericActionController a)
            {
                protConstructorInit(a);
            }

            public override void ActOnAutotestStartedEvent()
            {
                this.ActOnAutotestStartedEventFiber(false);
            }

            protected override void protInterfaceSwitch()
            {
                this.mAbstractController.InterfaceSwitchingManager.DisplaySwitcher.Switch(TestTypeGroup.MPO);
            }

            /// <summary>
            /// Only LocalMpo is accepted, and it gives PerformMpoIl, the one type that
            /// PerformAutoTest starts on a pool thread.
            /// </summary>
            protected override AutoTestType protGetTestTypeOnPerformAutotest()
            {
                AutoTestType _testType = AutoTestType.PerformTestFullEnd2End;
                switch (this.AutoTestInitiatorVar)
                {
                    case AutoTestInitiator.LocalMpo:
                        _testType = AutoTestType.PerformMpoIl;
                        break;

                    default: 
                        throw new Exception("Autotest must not happen");
                }
                return _testType;
            }

            /// <summary>
            /// Writes the loss limit and the channel count (narrowed to short) into the MPO
            /// structure, sets the polarity check directly on MPOOps, then disposes the marshaller.
            /// </summary>
            public override void protPushManagedTestSettingsToTestSettingsUnmanaged()
            {
                ConsolidatedSettings cse = this.mAbstractController.ModelMediatorFacade.ManagedTestSetting.FetchData();
                UnmanagedDataMarshaller<MpoTestSettingsUnmanaged> umf = new UnmanagedDataMarshaller<MpoTestSettingsUnmanaged>(
                    true, UnmanageDataMarshallerTypeE.MpoTestSettingsUnmanaged);
                MpoTestSettingsUnmanaged unmanMPO = umf.GetStructure();
                unmanMPO.LossLimit = cse.TestSettingsMPO.loss_limit.Loss;
                unmanMPO.ChannelsUnderTest = (short)cse.TestSettingsMPO.loss_limit.channelUnderTest;
                this.mAbstractController.ModelMediatorFacade.MPOOps.polarityCheck(cse.TestSettingsMPO.IsPolarityChecked);
                umf.Dispose();
            }

            /// <summary>
            /// Works like the fiber builder but with fewer steps. The info's testType is test_type
            /// as given, connector data comes from settings, and there are no limit-name overrides
            /// or network-limit rewriting. F_X5 takes the converted MPO result plus a new settings
            /// block with channels, loss limit and connection method. IP takes the inspection-probe
            /// result, and any other type keeps the empty container.
            /// </summary>
            public override SigmaTestResult PrepareAndGetSigmaTestResultFromTestResults(TestType test_type)
            {
                IDeepClone cloner = IDeepClonerFactory.GetDefaultDeepCloner();
                ConsolidatedSettings cse = this.mAbstractController.ModelMediatorFacade.ManagedTestSetting.FetchData();
                AutoTestInfoCommonManaged autoTestInfoManaged = AutoTestInfoCommonManaged.GetEmptyContainer();
                DualDeviceInfoManaged ddm = this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.GetManagedDualDeviceInfo();
                ProjectSettingsData ps = this.mAbstractController.ModelMediatorFacade.ProjectSettings.FetchData();

                this.mAbstractController.ModelMediatorFacade.TestViewMind.TestType = test_type;
                autoTestInfoManaged.testType = test_type;
                if (this.mAbstractController.mIsLocal)
                {
                    autoTestInfoManaged.CableLabel = this.mAbstractController.ModelMediatorFacade.LabelManagerController.GetCurrentTrimmedLabel();
                }
                else
                {
                    autoTestInfoManaged.CableLabel =
                        this.mAbstractController.ModelMediatorFacade.ManagedTestSetting.FetchData().AutoTestInfoManaged.CableLabel;
                }
                autoTestInfoManaged.siteData = ps.SiteData;
                autoTestInfoManaged.chOperator = ps.Operator;
                autoTestInfoManaged.chLicenseName = "Lic";
                autoTestInfoManaged.chRecertified = "N";
                DualDeviceInfoManaged ddim = this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.GetManagedDualDeviceInfo();
                autoTestInfoManaged.dualDeviceInfoManaged = cloner.DeepClone<DualDeviceInfoManaged>(ddim);
                TestSettingsDataMPO tsdm = cse.TestSettingsMPO;
                autoTestInfoManaged.cableHierarchy = cse.AutoTestInfoManaged.cableHierarchy;
                autoTestInfoManaged.limitDbData =
                    new LimitDbData(tsdm.loss_limit.Name, tsdm.loss_limit.Name, false);
                autoTestInfoManaged.cableDbData = CableDbData.GetContainer();
                autoTestInfoManaged.cableDbData.Name = tsdm.cable.Name;
                autoTestInfoManaged.cableDbData.Manufacturer = tsdm.cable.Manufacturer;
                autoTestInfoManaged.cableDbData.CableType = CableConnectorType.MPO;
                // Uses the same grade mapping as the fiber builder; unlisted grades stay
                // PassFailLimits.
                TestLimitGrade g = TestLimitGrade.PassFailLimits;
                switch (tsdm.cable.PerformanceGrade)
                {
                    case FiberCableGradeType.Noetest:
                        g = TestLimitGrade.PassFailLimits;
                        break;

                    case FiberCableGradeType.OM1:
                        g = TestLimitGrade.Multimode_62_1_OM1;
                        break;

                    case FiberCableGradeType.OM2:
                        g = TestLimitGrade.Multimode_50_OM2;
                        break;

                    case FiberCableGradeType.OM3:
                        g = TestLimitGrade.Multimode_300m_OM3;
                        break;

                    case FiberCableGradeType.OM4:
                        g = TestLimitGrade.Multimode_400m_OM4;
                        break;

                    case FiberCableGradeType.OM3p:
                        g = TestLimitGrade.Multimode_550m_OM5;
                        break;

                    case FiberCableGradeType.PureSM:
                        g = TestLimitGrade.Singlemode_PureSilica;
                        break;

                    case FiberCableGradeType.OS1:
                        g = TestLimitGrade.Singlemode_OSx_OS1;
                        break;

                    case FiberCableGradeType.OS2:
                        g = TestLimitGrade.Singlemode_OSx_OS2;
                        break;
                }
                autoTestInfoManaged.cableDbData.PerformanceGrade = g;

                autoTestInfoManaged.connectorDbData = ConnectorDbData.GetContainer();
                autoTestInfoManaged.connectorDbData.Name = tsdm.connector.Name;
                autoTestInfoManaged.connectorDbData.Manufacturer = tsdm.connector.Manufacturer;
                autoTestInfoManaged.connectorDbData.PerformanceGrade = g;

                SigmaTestResult result = SigmaTestResult.GetEmptyContainerFx();
                
                if (this.mAbstractController.ModelMediatorFacade.TestViewMind.TestType == TestType.F_X5)
                {
                    result.mpoTestResultFullManaged = getTestResultsFullManagedFromUnmanagedTestResult();
                    result.mpoTestResultFullManaged.mpo_test_settings = MPOTestSettingsManaged.GetEmptyContainer();
                    result.mpoTestResultFullManaged.mpo_test_settings.ChannelsUnderTest = 
                        cse.TestSettingsMPO.loss_limit.channelUnderTest;
                    result.mpoTestResultFullManaged.mpo_test_settings.LossLimit = 
                        cse.TestSettingsMPO.loss_limit.Loss;
                    result.mpoTestResultFullManaged.mpo_test_settings.ConnectionMethod =
                        cse.TestSettingsMPO.connection_method;
                }
                else if (this.mAbstractController.ModelMediatorFacade.TestViewMind.TestType == TestType.IP)
                {
                    result.ipTestResultFullManaged = getInspectionProbeTestResultsFullManagedFromUnmanagedTestResult();
                }
                
                result.autotestInfoCommonManaged = cloner.DeepClone<AutoTestInfoCommonManaged>(autoTestInfoManaged);
                this.mAbstractController.ModelMediatorFacade.TestResultsContainer.SetTestResult(
                    TestResultContainerOriginE.Local, result);
                return result;
            }

            private MPOTestResultManaged getTestResultsFullManagedFromUnmanagedTestResult()
            {
                // Casts the hardware's full result to MpoTestResultUnmanaged, which throws if
                // another type is held, then converts it.
                MpoTestResultUnmanaged unmanagedRaw = (MpoTestResultUnmanaged)this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.GetUnmanagedFullTestResults();
                MPOTestResultManaged result = SigmaTestResultUtilityMPO.UnmanagedTestResultToManagedTestResults(unmanagedRaw);
                return result;
            }

            private InspectionProbeTestResultManaged getInspectionProbeTestResultsFullManagedFromUnmanagedTestResult()
            {
                InspectionProbeTestResult unmanagedRaw = this.mAbstractController.ModelMediatorFacade.InspectionProbeOps.getInspectionProbeTestResult();
                InspectionProbeTestResultManaged result = SigmaTestResultsUtilityIP.UnmanagedTestResultToManagedTestResults(
                    unmanagedRaw);
                return result;
            }

            /// <summary>
            /// Sets the flags without touching the talkset. With calibration it shows the
            /// in-progress box, sets SetReference, pushes settings and then calls
            /// PerformCalibration(MPO). Without calibration it shows the IlmLocate message, sets
            /// MapSettings, pushes settings and then starts performMPOFiberMap. In both cases
            /// settings are pushed before the hardware call that uses them.
            /// </summary>
            protected override void protPerformSetReferenceIfLocal(Boolean performCalib, DualDeviceInfoManaged d)
            {
                this.protSetRefInProgressFlagSetting(false);
                if (performCalib)
                {
                    this.mAbstractController.ModelMediatorFacade.SigmaMessageBox.ShowModalMode(
                       this.mAbstractController.ModelMediatorFacade.LanguageMgrController.GetString(LanguageKey.StSetReferenceInProgressLoc)
                       );
                    this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.DeviceState = DeviceState.SetReference;
                    this.PushManagedTestSettingsToTestSettingsUnmanaged();
                    this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.PerformCalibration(CalDirection.MPO);
                }
                else
                {
                    this.mAbstractController.ModelMediatorFacade.SigmaMessageBox.ShowModalMode(
                       this.mAbstractController.ModelMediatorFacade.LanguageMgrController.GetString(LanguageKey.IlmLocate)
                       );
                    this.mAbstractController.ModelMediatorFacade.DalrovoFacade.Common.DeviceState = DeviceState.MapSettings;
                    this.PushManagedTestSettingsToTestSettingsUnmanaged();
                    this.mAbstractController.ModelMediatorFacade.MPOOps.performMPOFiberMap();
                }
            }

            /// <summary>
            /// Resets busy, ready, the result and the device state without touching the talkset.
            /// Unlike the copper and fiber versions, it neither notifies mIViewSetReferenceUpdate
            /// nor changes the message box.
            /// </summary>
            public override void setReferenceCompleted(SetReferenceCompletedE s)
            {
                switch (s)
                {

                    case SetReferenceCompletedE.SuccessfulSetReference:
                        break;
                }
                this.protCommonProcedureOnSetRefCompleted(false);
            }

            /// <summary>
            /// MPO units have no wiremap from tools.
            /// </summary>
            public override void performWiremapFromTools() {}

            protected override bool protHasWiremap()
            {
                return false;
            }
        }


        /// <summary>
        /// Holds an IChangeLanguage handler, reached through ControllerFacade; the handler is null
        /// until it is set.
        /// </summary>
        public class Facade
        {
            private AbstractGenericActionController mController;
            private IChangeLanguage mIChangeLanguage;

            public Facade(AbstractGenericActionController a)
            {
                this.mController = a;
            }

            public IChangeLanguage LanguageChange
            {
                get
                {
                    return this.mIChangeLanguage;
                }
                set
                {
                    this.mIChangeLanguage = value;
                }
            }
        }

        /// <summary>
        /// Per-unit startup steps plus the two flags that gate autotests. isBusyAtAutoTest is true
        /// while a test or a set reference runs. isControllerReady is false from the start of a
        /// test or set reference until completion, abort or timeout.
        /// </summary>
        public abstract class ABaseControllerOps
        {
            private AbstractGenericActionController mGenericController;
            private bool isBusyAtAutoTest;
            /// <summary>
            /// Starts false, so the first PerformAutoTest returns at once unless some caller has
            /// set it true.
            /// </summary>
            private bool isControllerReady;

            protected abstract void protInitLookupTables();
            protected abstract bool protHasAutotestOnConnect();
            protected abstract bool protShouldLoadLimitFile();

            public ABaseControllerOps(AbstractGenericActionController a)
            {
                this.mGenericController = a;
            }

            /// <summary>
            /// Applies the sleep and power-off and audio settings, builds the subclass lookup
            /// tables and shows the battery level, which needs the top bar view. A local unit also
            /// loads the limit file and sets autotest-on-connect from the copper settings when the
            /// subclass allows; a remote unit skips both. The return value is always
            /// NoProblemoSennor.
            /// </summary>
            public SynelorError Initialize()
            {
                Boolean bIsLocal = this.mGenericController.ModelMediatorFacade.UnitInfo.IsLocal();
                this.mGenericController.ModelMediatorFacade.SystemSettingsOps.SetSleepAndAutoPowerOff();
                this.mGenericController.ModelMediatorFacade.AudioController.SetAudioSettings();
                this.protInitLookupTables();
                this.mGenericController.ViewOps.SetViewBatteryReading();
                if (bIsLocal)
                {
                    ConsolidatedSettings cse = this.mGenericController.ModelMediatorFacade.ManagedTestSetting.FetchData();
                    if (this.protShouldLoadLimitFile())
                    {
                        this.mGenericController.ModelMediatorFacade.LimitLoader.LoadLimitFile();
                    }
                    if (this.protHasAutotestOnConnect())
                    {
                        this.mGenericController.ModelMediatorFacade.DalrovoFacade.Common.ToggleAutoTestOnConnection(cse.TestSettingsCu.StartAutoTestOnConnect);
                    }
                }
                return SynelorError.NoProblemoSennor;
            }

            /// <summary>
            /// Always returns true.
            /// </summary>
            public bool IsControllerReadyToReceiveEvents()
            {
                return true;
            }

            public bool ControllerBusyAtAutotest()
            {
                return this.isBusyAtAutoTest;
            }

            public void SetBusyAtAutoTestFlag(bool s)
            {
                this.isBusyAtAutoTest = s;
            }

            public void SetControllerReadyState(bool state)
            {
                this.isControllerReady = state;
            }

            public bool IsControllerReady()
            {
                return this.isControllerReady;
            }
        }

        /// <summary>
        /// Copper startup: builds the copper post-processing lookup tables, loads the limit file
        /// and applies autotest-on-connect.
        /// </summary>
        private class CopperControllerOps : ABaseControllerOps
        {
            private AbstractGenericActionController mGenericController;

            public CopperControllerOps(AbstractGenericActionController a)
                : base(a)
            {
                this.mGenericController = a;
            }

            protected override void protInitLookupTables()
            {
                CopperPostProcessing.initLookupTables();
            }

            protected override bool protHasAutotestOnConnect()
            {
                return true;
            }

            protected override bool protShouldLoadLimitFile()
            {
                return true;
            }
        }

        /// <summary>
        /// Fiber startup: no lookup tables, the limit file is loaded, and autotest-on-connect is
        /// not applied.
        /// </summary>
        private class FiberControllerOps : ABaseControllerOps
        {
            private AbstractGenericActionController mGenericController;

            public FiberControllerOps(AbstractGenericActionController a)
                : base(a)
            {
                this.mGenericController = a;
            }

            protected override void protInitLookupTables()
            {
            }

            protected override bool protHasAutotestOnConnect()
            {
                return false;
            }

            protected override bool protShouldLoadLimitFile()
            {
                return true;
            }
        }

        /// <summary>
        /// MPO startup: no lookup tables, no limit file and no autotest-on-connect. The constructor
        /// installs no limit loader for MPO units.
        /// </summary>
        private class MPOControllerOps : ABaseControllerOps
        {
            private AbstractGenericActionController mGenericController;

            public MPOControllerOps(AbstractGenericActionController a)
                : base(a)
            {
                this.mGenericController = a;
            }

            protected override void protInitLookupTables()
            {
            }

            protected override bool protHasAutotestOnConnect()
            {
                return false;
            }

            protected override bool protShouldLoadLimitFile()
            {
                return false;
            }
        }

        /// <summary>
        /// Buttons whose save state is reset after a label has been saved.
        /// </summary>
        private List<IViewAutoTestButton> mListIViewAutoTestButton = new List<IViewAutoTestButton>();
        /// <summary>
        /// Views refreshed by RefreshViews_ForceRefresh, such as after the settings part of a
        /// PUSH_ATION message.
        /// </summary>
        private List<IViewAutoRefreshValueDisplay> mListIViewAutoRefreshDisplayValue = new List<IViewAutoRefreshValueDisplay>();
        /// <summary>
        /// Views refreshed after REMOTE_VIEW_DATA updates.
        /// </summary>
        private List<IViewAutoRefreshValueDisplay> mListIViewAutoRefreshDisplayData = new List<IViewAutoRefreshValueDisplay>();

        private ControllerStrategyChanger mStrategyChanger;
        private SigmaModelMediatorFacade mSigmaModelMediatorFacade;
        private IViewMessageBox mIViewMessageBox;
        private IViewTopBar mIViewTopBar;
        private IViewMasterView mIViewMasterView;
        private IViewLearnViewNvp mIViewLearnViewNvp;
        private IViewInspectionProbe mIViewInspectionProbe;
        private IViewPowerMeterUpdate mIViewPowerMeter;
        private IViewMPOReferenceUpdate mIViewMPOReferenceUpdate;
        private IViewSetReferenceUpdate mIViewSetReferenceUpdate;
        private IControllerTouchLensOperation mIControllerTouchLensOperation;
        /// <summary>
        /// Listeners that setAutotestHeaders gives the new label.
        /// </summary>
        private List<IViewAutotestUpdateHeaders> mIViewAutotestUpdateHeaders = 
            new List<IViewAutotestUpdateHeaders>();
        private AutotestEventFinishNotification mAutotestEventFinishNotification;
        private IViewCloudButtonOps mIViewCloudButtonOps;
        private IViewToneOps mIViewToneOps;
        private ISigmaHelp mISigmaHelp;
        /// <summary>
        /// Local or remote database behaviour, chosen by the isLocal constructor argument.
        /// </summary>
        protected IDatabaseControllerOps mIDatabaseControllerOps;
        private IViewKeyboardInputBox mIViewKeyboardInputBox;
        private IDataViewList mIDataViewList;
        private ABaseAutotestDisplayResults mIAutotestDisplayResults;
        private IStrategyAutotestDataToGuiManager mIStrategyAutotestDataToGuiManager;
        public ABaseLabelingValidation mILabelingValidation;
        /// <summary>
        /// The current autotest ops. The constructor does not set it, so it must be installed
        /// through StrategyChanger or the AutoTestOps setter before any event that uses it arrives.
        /// </summary>
        private IAutoTestControllerOps mIAutoTestOps;
        /// <summary>
        /// Receives TimeoutFailureHandler on timeout. It is set only through
        /// AutotestTimeoutController and is independent of mIAutoTestOps.
        /// </summary>
        private IAutotestTimeoutController mIAutotestTimeout;
        private ABaseAutoTestDataDisplay mIAutoTestDataDisplay;
        private InterfaceSwitchingManagerFacade mInterfaceSwitchingManagerFacade;
        private IViewUtilityController mIViewUtilityController;
        private IAutotestCommonSaving mIAutotestCommonSaving;
        /// <summary>
        /// Re-entry guard for abortCurrentAutoTestDueToError; volatile makes each read see the
        /// latest written value across threads.
        /// </summary>
        private volatile Boolean inProgressabortCurrentAutoTestDueToError = false;
        /// <summary>
        /// Serializes prvProcessReceivedSigmaMessage.
        /// </summary>
        private object objlockSigmaRxMsg = new Object();
        /// <summary>
        /// Delay argument passed to SigmaMessageBox.CloseAsync after SETREF_, AUTOTEST_ERROR and
        /// SET_IP_REFERENCE events.
        /// </summary>
        public const Int32 CLOSE_ASYNC_DELAY = 5000;
        /// <summary>
        /// Lets ControllerOps_ShutdownActionController run its body only once.
        /// </summary>
        private InterLocker interlockerShutdown = new InterLocker();

        public AbstractGenericActionController.Facade mFacade;
        /// <summary>
        /// Fixed at construction. It decides the label source, who saves to the database and which
        /// settings pushes are sent.
        /// </summary>
        private readonly Boolean mIsLocal;
        private ABaseControllerOps mIControllerOps;
        /// <summary>
        /// True when tone events should be acted on. It starts true, and TALKSET_OFF sets it true
        /// while TALKSET_ON sets it false.
        /// </summary>
        private Boolean mEvtflag_callsetDisabled = true;
        /// <summary>
        /// Number of consecutive qualifying TIMER_TICK events before TimeoutFailureHandler runs.
        /// </summary>
        private const int AUTOTEST_TIMEOUT = 24;
        /// <summary>
        /// Consecutive ticks seen while busy in Autotest. TEST_COMPLETE, any non-qualifying tick
        /// and a timeout reset it to 0.
        /// </summary>
        private int mAutotestTicks;

        /// <summary>
        /// Runs only the field initializers and leaves the mediator facade, the ops objects and the
        /// strategy changer null. The bool overload chains to it.
        /// </summary>
        public AbstractGenericActionController()
        {
        }

        /// <summary>
        /// Creates the mediator facade first, because the unit type read at boot is reached through
        /// it. The unit type then picks the controller ops, the limit loader (fiber and copper
        /// only) and the initial labeling validator, and any other unit type throws
        /// NotSupportedException. Finally, isLocal picks local or remote database ops.
        /// </summary>
        public AbstractGenericActionController(bool isLocal)
            : this()
        {
            this.mSigmaModelMediatorFacade = new SigmaModelMediatorFacade();

            this.mFacade = new AbstractGenericActionController.Facade(this);
            ProbeWrapperFactory.GetDefaultWrapperFactory();

            this.mStrategyChanger = new AbstractGenericActionController.ControllerStrategyChanger(this);
            if (ModelMediatorFacade.UnitInfo.UnitTypeOnBootUp == UnitInfoOnBootUp.Fiber)
            {
                mSigmaModelMediatorFacade.LimitLoader = new FiberLimitLoader(mSigmaModelMediatorFacade);
                this.mIControllerOps = new AbstractGenericActionController.FiberControllerOps(this);
                LabelingValidation = LabelingValidationFactory.GetLabelingValidation(TestType.FX);
            }
            else if (ModelMediatorFacade.UnitInfo.UnitTypeOnBootUp == UnitInfoOnBootUp.MPO)
            {
                this.mIControllerOps = new AbstractGenericActionController.MPOControllerOps(this);
                LabelingValidation = LabelingValidationFactory.GetLabelingValidation(TestType.F_X5);
            }
            else if (ModelMediatorFacade.UnitInfo.UnitTypeOnBootUp == UnitInfoOnBootUp.Copper)
            {
                mSigmaModelMediatorFacade.LimitLoader = new CopperLimitLoader(mSigmaModelMediatorFacade);
                this.mIControllerOps = new AbstractGenericActionController.CopperControllerOps(this);
                LabelingValidation = LabelingValidationFactory.GetLabelingValidation(TestType.NE);
            }
            else
            {
                throw new NotSupportedException();
            }
            this.mIsLocal = isLocal;

            if(isLocal)
            {
                this.mIDatabaseControllerOps = new DatabaseControllerOpsLocal(this);
            }
            else
            {
                this.mIDatabaseControllerOps = new DatabaseControllerOpsRemote();
            }
        }

        public SigmaModelMediatorFacade ModelMediatorFacade
        {
            get
            {
                return this.mSigmaModelMediatorFacade;
            }
        }

        public ControllerStrategyChanger StrategyChanger
        {
            get
            {
                return this.mStrategyChanger;
            }
        }

        /// <summary>
        /// Shortcut to the mediator facade's message box.
        /// </summary>
        public ISigmaMessageBox SigmaMessageBox
        {
            get
            {
                return this.ModelMediatorFacade.SigmaMessageBox;
            }
        }

        public ISigmaHelp SigmaHelp
        {
            get
            {
                return this.mISigmaHelp;
            }
            set
            {
                this.mISigmaHelp = value;
            }
        }

        /// <summary>
        /// Calls AutoRefreshDisplay on each view in list order, and an empty list does nothing. If
        /// a view adds or removes entries in the same list during its refresh, the foreach throws
        /// InvalidOperationException.
        /// </summary>
        private void refreshViewsCommon_ForceRefresh(List<IViewAutoRefreshValueDisplay> lst)
        {
            foreach (IViewAutoRefreshValueDisplay v in lst)
            {
                v.AutoRefreshDisplay();
            }
        }

        /// <summary>
        /// Interface implementation that refreshes only the value list, not the data list.
        /// </summary>
        public void AutoRefreshDisplay()
        {
            RefreshViews_ForceRefresh();
        }

        public void RefreshViews_ForceRefresh()
        {
            this.refreshViewsCommon_ForceRefresh(this.mListIViewAutoRefreshDisplayValue);
        }

        public void RefreshViews_ForceRefreshData()
        {
            this.refreshViewsCommon_ForceRefresh(this.mListIViewAutoRefreshDisplayData);
        }

        public IDatabaseControllerOps DatabaseControllerOps { get { return mIDatabaseControllerOps; } }

        public void ChangeKeyBoardViewInputBox(IViewKeyboardInputBox k) { this.mIViewKeyboardInputBox=k; }

        public IViewKeyboardInputBox ViewKeyboardInputBox { get { return this.mIViewKeyboardInputBox;  } set {this.mIViewKeyboardInputBox = value;} }

        public IDataViewList DataViewList { get { return mIDataViewList; } set { mIDataViewList = value; } }

        public ABaseAutotestDisplayResults AutotestDisplayResults { get { return mIAutotestDisplayResults; } set { mIAutotestDisplayResults = value; } }

        public IStrategyAutotestDataToGuiManager StrategyAutotestDataToGuiManager { get { return mIStrategyAutotestDataToGuiManager; } set { mIStrategyAutotestDataToGuiManager = value; } }

        public ABaseLabelingValidation LabelingValidation { get { return mILabelingValidation; } set { mILabelingValidation = value; } }

        /// <summary>
        /// Needs ChangeMasterView to have run first.
        /// </summary>
        public void MasterView_ForceRefresh()
        {
            this.mIViewMasterView.ForceRefresh();
        }


        /// <summary>
        /// Returns a new ViewOpsV1 on every access. Because the adapter holds no state, each access
        /// costs only an allocation.
        /// </summary>
        public IViewOps ViewOps
        {
            get
            {
                return new ViewOpsV1(this);
            }
        }

        public IAutoTestControllerOps AutoTestOps
        {
            get
            {
                return this.mIAutoTestOps;
            }
            set
            {
                this.mIAutoTestOps = value;
            }
        }

        /// <summary>
        /// Set-only property. The controller calls TimeoutFailureHandler through it from
        /// TIMER_TICK.
        /// </summary>
        public IAutotestTimeoutController AutotestTimeoutController
        {
            set
            {
                this.mIAutotestTimeout = value;
            }
        }

        public ABaseAutoTestDataDisplay AutoTestDataDisplayOps
        {
            get
            {
                return this.mIAutoTestDataDisplay;
            }
            set
            {
                this.mIAutoTestDataDisplay = value;
            }
        }

        public InterfaceSwitchingManagerFacade InterfaceSwitchingManager
        {
            get
            {
                return this.mInterfaceSwitchingManagerFacade;
            }
            set
            {
                this.mInterfaceSwitchingManagerFacade = value;
            }
        }

        public IViewUtilityController ViewUtilityController
        {
            get
            {
                return this.mIViewUtilityController;
            }
            set
            {
                this.mIViewUtilityController = value;
            }
        }

        public IAutotestCommonSaving AutotestCommonSaving
        {
            get
            {
                return this.mIAutotestCommonSaving;
            }
            set
            {
                this.mIAutotestCommonSaving = value;
            }

        }


        /// <summary>
        /// Error abort that returns the UI to NONE_SELECTED and stops the hardware test; used for
        /// AUTOTEST_ERROR.
        /// </summary>
        private void abortCurrentAutoTestDueToError()
        {
            this.abortCurrentAutoTestDueToError(UIStates.NONE_SELECTED, true);
        }

        /// <summary>
        /// Same as the error abort, but it skips StopAutotest; used for
        /// RQuickTestFiberAdapterSerialMismatch.
        /// </summary>
        private void abortCurrentAutoTestDueToErrorWithoutStop()
        {
            this.abortCurrentAutoTestDueToError(UIStates.NONE_SELECTED, false);
        }

        /// <summary>
        /// While an abort is in progress, a nested call returns without doing anything. The flag is
        /// reset only after the inner call returns normally, so if that call throws, the flag stays
        /// true and later aborts are skipped.
        /// </summary>
        private void abortCurrentAutoTestDueToError(UIStates uiState, Boolean bStopAutotest)
        {

            if (inProgressabortCurrentAutoTestDueToError == false)
            {
                inProgressabortCurrentAutoTestDueToError = true;
                AutoTestOps.abortCurrentAutoTestDueToError(uiState, bStopAutotest);
                inProgressabortCurrentAutoTestDueToError = false;
            }

        }


        /// <summary>
        /// Used for AUTOTEST_CANCELLED. Only the saved flag changes; busy, ready and device state
        /// are left as they are.
        /// </summary>
        private void discardTestResult()
        {
            this.AutoTestOps.DiscardTestResult();
        }

        /// <summary>
        /// Reads the hardware's full result, casts it to CopperTestResultFull (which throws if
        /// another type is held) and converts it using the prepared test info.
        /// CopperAutotestControllerOps calls it while building the copper result.
        /// </summary>
        private TestResultsFullManaged getCuTestResultsFullManagedFromUnmanagedTestResult(AutoTestInfoCommonManaged autoTestInfo)
        {
            TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("inside getCuTestResultsFullManagedFromUnmanagedTestResult 1");
            CopperTestResultFull unmanagedRaw = (CopperTestResultFull)this.mSigmaModelMediatorFacade.DalrovoFacade.Common.GetUnmanagedFullTestResults();
            TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("inside getCuTestResultsFullManagedFromUnmanagedTestResult 2");
            TestResultsFullManaged result = SigmaTestResultUtilityCopper.UnmanagedTestResultToManagedTestResults(
                unmanagedRaw, autoTestInfo);
            TimePerfLoggerFactory.DefaultPerformanceLogger.LogTime("inside getCuTestResultsFullManagedFromUnmanagedTestResult 3");
            return result;
        }

        private void setResultToSavedAndCloseKeyboardAndSetAllAutotestButtonSaveToFalse()
        {
            this.setResultToSavedAndCloseKeyboardAndSetAllAutotestButtonSaveToFalse(true);
        }

        /// <summary>
        /// Closes the keyboard, marks the result saved if asked, and resets the save state of each
        /// registered autotest button. The parameterless overload always passes true.
        /// </summary>
        private void setResultToSavedAndCloseKeyboardAndSetAllAutotestButtonSaveToFalse(Boolean setResultToAlreadySaved)
        {
            mIViewKeyboardInputBox.CloseKeyBoardInput();
            if (setResultToAlreadySaved)
            {
                this.mIAutoTestOps.SetResultToAlreadySaved();
            }
            for (int i = 0; i < mListIViewAutoTestButton.Count; i++)
            {
                this.mListIViewAutoTestButton[i].SetButtonSaveToFalse();
            }
        }

        /// <summary>
        /// Bundles one UpdateHeader call per registered listener into a delegate that captures
        /// label, and hands it to ViewUtilityController.ViewMethodAutoInvokeIfNeeded.
        /// </summary>
        private void setAutotestHeaders(String label)
        {
            DelegateVoidReturnVoidParam del = delegate()
            {
                foreach (IViewAutotestUpdateHeaders a in this.mIViewAutotestUpdateHeaders)
                {
                    a.UpdateHeader(label);
                }
            };
            ViewUtilityController.ViewMethodAutoInvokeIfNeeded(del);
        }

#region delegate functions
        public Facade ControllerFacade
        {
            get
            {
                return this.mFacade;
            }
        }

        /// <summary>
        /// Reads one message under objlockSigmaRxMsg and acts on its type. The finally block calls
        /// FlushMessagesAndEnableNewRxReception on every exit, including the early return for a
        /// null or empty message and any exception. Exceptions are not caught here and reach the
        /// caller. Message types other than the two handled are ignored.
        /// </summary>
        private void prvProcessReceivedSigmaMessage()
        {
            lock(objlockSigmaRxMsg) {
            SigmaMsgData sigMsgData;
            try
            {
                sigMsgData = this.ModelMediatorFacade.SigmaComms.GetSigmaMessage();
                if ((sigMsgData == null) || (sigMsgData.LenOfDataArray == 0))
                {
                    return;
                }

                // control gets beyond here only cos a message has arrived
                DebuggerFactory.DefaultDebugger.WriteLine("Sigma Msg Rx:" + sigMsgData.MessageType);
                switch (sigMsgData.MessageType)
                {
                case SigmaCommMsgType.PUSH_ATION:
                    // Deserializes the payload into SigmaCommData. The flags checked below are
                    // independent, so one message can trigger several of the blocks, in this
                    // order.
                    SigmaCommData scd = MemoryStreamHelper.GetObjectFromArrayByte<SigmaCommData>(sigMsgData.DataBytes);
                    // Settings block: sets the UTC time, stores the test, label and project
                    // settings plus two system settings from the pushed data, then refreshes the
                    // value views. It runs before the label block, so the label block's file-based
                    // check sees the label settings just stored.
                    if (scd.bPushSettingToRemote)
                    {
                        DataForRemoteOnly drm = scd.DataRemote;
                        this.ModelMediatorFacade.SigmaDateTime.SetSystemUtcTime(drm.dateTime);
                        this.ModelMediatorFacade.ManagedTestSetting.PushDataToMemoryAndFile(drm.ConsolidatedData);
                        this.ModelMediatorFacade.LabelSettingData.PushDataToMemoryAndFile(drm.LabelData);
                        this.ModelMediatorFacade.ProjectSettings.PushDataToMemoryAndFile(drm.ProjectSetting);
                        SystemSettingsData ss = this.ModelMediatorFacade.ManagedSystemSetting.FetchData();
                        ss.LengthMetricUnit = drm.LengthMetricUnit;
                        ss.DateTimeFormat = drm.DateTimeFormat;
                        this.ModelMediatorFacade.ManagedSystemSetting.PushDataToMemoryAndFile(ss);
                        this.RefreshViews_ForceRefresh();
                    }
                    // Label block. When a label arrives and the current result is unsaved, a local
                    // unit saves it, and a remote unit shows it and marks the result saved only if
                    // the sender reports it as saved. When the result is already saved, only a
                    // remote unit with file-based labeling takes the label.
                    if (scd.bPushRemoteLabel)
                    {
                        RemoteLabelToFarEnd rl = scd.LabelToSend;
                        LabelSettingsData l = this.ModelMediatorFacade.LabelSettingData.FetchData();
                        Boolean isFileBased = l.IsFileBasedLabeling();
                        if ((rl != null) && (!AutoTestOps.AutoTestOpsStatus.ResultSaved))
                        {

                            // The local unit saves to the database. With file-based labeling it
                            // uses its own current label instead of the received one, and it
                            // pushes its settings back to the remote afterwards.
                            if (mIsLocal)
                            {
                                mIViewKeyboardInputBox.CloseKeyBoardInput();
                                String work = null;
                                if (isFileBased)
                                {
                                    work = this.ModelMediatorFacade.LabelManagerController.GetCurrentTrimmedLabel();
                                }
                                else
                                {
                                    work = StringHelper.SafeTrimmer(rl.Label);
                                }
                                SigmaTestResult sigmaTestResultNE = mIStrategyAutotestDataToGuiManager.IStrategyAutotestDataToGui.GetSigmaTestResult();
                                sigmaTestResultNE.autotestInfoCommonManaged.CableLabel = work;
                                this.mIAutotestCommonSaving.UpdateCurrentLabelAndHeader();
                                setAutotestHeaders(work);
                                this.mIDatabaseControllerOps.PerformDatabaseResultSaving(sigmaTestResultNE);
                                this.setResultToSavedAndCloseKeyboardAndSetAllAutotestButtonSaveToFalse();
                                mSigmaModelMediatorFacade.PushMessageController.PushSettingsToRemote();
                            }
                            else
                            {
                                mIViewKeyboardInputBox.CloseKeyBoardInput();
                                String work = StringHelper.SafeTrimmer(rl.Label);
                                SigmaTestResult sigmaTestResultNE = mIStrategyAutotestDataToGuiManager.IStrategyAutotestDataToGui.GetSigmaTestResult();
                                sigmaTestResultNE.autotestInfoCommonManaged.CableLabel = work;
                                setAutotestHeaders(work);
                                if (rl.isSaved)
                                {
                                    this.setResultToSavedAndCloseKeyboardAndSetAllAutotestButtonSaveToFalse();
                                }
                            }
                        }
                        else if (rl != null)
                        {
                            if ((isFileBased) && (!mIsLocal))
                            {
                                mIViewKeyboardInputBox.CloseKeyBoardInput();
                                String work = StringHelper.SafeTrimmer(rl.Label);
                                SigmaTestResult sigmaTestResultNE = mIStrategyAutotestDataToGuiManager.IStrategyAutotestDataToGui.GetSigmaTestResult();
                                sigmaTestResultNE.autotestInfoCommonManaged.CableLabel = work;
                                setAutotestHeaders(work);
                                if (rl.isSaved)
                                {
                                    this.setResultToSavedAndCloseKeyboardAndSetAllAutotestButtonSaveToFalse();
                                }
                            }
                        }
                    }

                    // near end device does the validation
                    if (mIsLocal && scd.bLabelFromRemoteForValidation)
                    {
                        // Validation block on the local unit. A label already in the database is
                        // reported back to the remote and nothing is saved. A new label closes the
                        // message box, becomes the result's label and is saved, then it is pushed
                        // to the far end with both flags true before the settings push.
                        String work = scd.LabelToSendForValidation.Label;
                        Boolean exists = this.ModelMediatorFacade.Db.CheckIfLabelIdExist(work);
                        if (exists == true)
                        {
                            this.ModelMediatorFacade.PushMessageController.InformRemoteThatLabelAlreadyExist(work);
                        }
                        else
                        {
                            this.ModelMediatorFacade.SigmaMessageBox.CloseAsync();
                            SigmaTestResult sigmaTestResultNE = mIStrategyAutotestDataToGuiManager.IStrategyAutotestDataToGui.GetSigmaTestResult();
                            sigmaTestResultNE.autotestInfoCommonManaged.CableLabel = work;
                            this.mIAutotestCommonSaving.UpdateCurrentLabelAndHeader();
                            setAutotestHeaders(work);
                            this.mIDatabaseControllerOps.PerformDatabaseResultSaving(sigmaTestResultNE);
                            setResultToSavedAndCloseKeyboardAndSetAllAutotestButtonSaveToFalse();
                            this.ModelMediatorFacade.PushMessageController.PushLabelToFarEnd(work, true, true);
                            this.ModelMediatorFacade.PushMessageController.PushSettingsToRemote();
                        }
                    }

                    // Duplicate-label handling on the remote unit; only the continue question is
                    // acted on. The yes/no box runs through ViewMethodAutoInvokeIfNeeded. On yes
                    // or OK the remote takes the label, marks the result saved and pushes the
                    // label back with the flags true and false.
                    if ((!mIsLocal) && (scd.labelDuplicateCommDataOp != LabelSigmaCommDataOpE.NOTHING))
                    {
                        LabelSigmaCommDataOpE o = scd.labelDuplicateCommDataOp;
                        switch (o)
                        {
                        case LabelSigmaCommDataOpE.REMOTE_DO_U_WANT_TO_CONTINUE_QUESTION:
                            {
                                String lbl = scd.LabelToSend.Label;
                                DelegateVoidReturnVoidParam del = delegate()
                                {
                                    DialogResult d = this.ModelMediatorFacade.SigmaMessageBox.ShowMessageBox(
                                    String.Empty,
                                    String.Format(this.ModelMediatorFacade.LanguageMgrController.GetString(LanguageKey.StSigmaDuplicateLabelOtherEndQueryLoc),
                                    lbl)
                                    , MessageBoxIcon.Exclamation, MessageBoxButtons.YesNo);
                                    if (ViewUtilityCrossCut.IsDialogResultOkOrYes(d))
                                    {
                                        this.setAutotestHeaders(lbl);
                                        this.setResultToSavedAndCloseKeyboardAndSetAllAutotestButtonSaveToFalse();
                                        this.ModelMediatorFacade.PushMessageController.PushLabelToFarEnd(lbl, true, false);
                                    }
                                };
                                this.mIViewUtilityController.ViewMethodAutoInvokeIfNeeded(del);
                            }
                            break;
                        }
                    }

                    break;

                case SigmaCommMsgType.REMOTE_VIEW_DATA:
                    // A null payload or a null overview is ignored. Otherwise the remote view data
                    // is updated and the data views are refreshed.
                    RemoteViewData mr = MemoryStreamHelper.GetObjectFromArrayByte<RemoteViewData>(sigMsgData.DataBytes);
                    if (mr != null)
                    {
                        if (mr.dataViewFieldsOverview != null)
                        {
                            this.ModelMediatorFacade.RemoteViewDataTransferController.UpdateRemoteViewData(mr, false);
                            RefreshViews_ForceRefreshData();
                        }
                    }
                    break;
                }

                
            }
            finally
            {
                this.ModelMediatorFacade.SigmaComms.FlushMessagesAndEnableNewRxReception();
            }
            }
        }


#endregion

        public ABaseControllerOps ControllerOps
        {
            get
            {
                return this.mIControllerOps;
            }
        }

        /// <summary>
        /// Runs once, because the interlocker rejects later calls. It closes the database if one
        /// exists, disposes audio, stops the hardware event thread and exits the test. The master
        /// view is told to exit last.
        /// </summary>
        public void ControllerOps_ShutdownActionController()
        {
            if (interlockerShutdown.CheckLockAndSetIfFree())
            {
                if (mSigmaModelMediatorFacade.Db != null)
                {
                    mSigmaModelMediatorFacade.Db.closeAndDisposeDbConnection();
                }
                this.ModelMediatorFacade.AudioController.Dispose();
                ModelMediatorFacade.DalrovoFacade.Common.StopEventThread();
                ModelMediatorFacade.DalrovoFacade.Common.ExitTest();
                mIViewMasterView.Exit();
            }
        }

        /// <summary>
        /// Dispatches hardware events. Ids whose name starts with SETREF_ are handled before the
        /// switch: Substring(7) drops the 7-character prefix, and the rest must name a
        /// SetReferenceCompletedE member. For example, SETREF_ followed by SetReferenceSucceeded
        /// parses to SetReferenceSucceeded. Enum.Parse throws ArgumentException when no member
        /// matches. Ids not listed in the switch are ignored.
        /// </summary>
        public void ControllerOps_ActOnEvent(DalrovoEventId id)
        {
            String name = id.ToString();
            if (name.StartsWith("SETREF_"))
            {
                this.AutoTestOps.setReferenceCompleted((SetReferenceCompletedE)Enum.Parse(typeof(SetReferenceCompletedE), name.Substring(7)));
                this.SigmaMessageBox.CloseAsync(CLOSE_ASYNC_DELAY);
                return;
            }
            switch (id)
            {
                case DalrovoEventId.TEST_COMPLETE:
                    // The tick counter is reset before the completion handling, so counting starts
                    // from 0 for the next test.
                    this.mAutotestTicks = 0;
                    this.AutoTestOps.AutoTest_CompletedActOnEvent();
                    break;
                case DalrovoEventId.AUTOTEST_STARTED:
                    this.AutoTestOps.ActOnAutotestStartedEvent();
                    break;
                // Cancellation only marks the result discarded; busy, ready and device state are
                // not changed.
                case DalrovoEventId.AUTOTEST_CANCELLED:
                    this.discardTestResult();
                    break;
                case DalrovoEventId.AUTOTEST_ERROR:
                    this.abortCurrentAutoTestDueToError();
                    this.SigmaMessageBox.CloseAsync(CLOSE_ASYNC_DELAY);
                    break;
                case DalrovoEventId.RQuickTestFiberAdapterSerialMismatch:
                    this.abortCurrentAutoTestDueToErrorWithoutStop();
                    break;
                case DalrovoEventId.SET_IP_REFERENCE:
                    this.goHomeAndCompleteSetReference();
                    this.SigmaMessageBox.CloseAsync(CLOSE_ASYNC_DELAY);
                    break;
                // After each message, a remote unit pushes its managed settings to the unmanaged
                // side again, so settings stored from a PUSH_ATION message reach the hardware
                // layer.
                case DalrovoEventId.SIGMA_MESSAGE_RECEIVED:
                    this.prvProcessReceivedSigmaMessage();
                    if (!this.mIsLocal)
                    {
                        this.AutoTestOps.PushManagedTestSettingsToTestSettingsUnmanaged();
                    }
                    break;
                // A local unit sends its settings each time a far end connects.
                case DalrovoEventId.FAR_END_CONNECTED:
                    if (this.mIsLocal)
                    {
                        this.ModelMediatorFacade.PushMessageController.PushSettingsToRemote();
                    }
                    break;
                case DalrovoEventId.BATTERY_LEVEL_CHANGED:
                    this.ViewOps.SetViewBatteryReading();
                    break;
                case DalrovoEventId.BLUETOOTH_CONNECTED:
                case DalrovoEventId.BLUETOOTH_DISCONNECTED:
                    // Both the top bar and the cloud button follow the connection state, so
                    // SetIViewCloudButtonOps must have run first.
                    this.ViewOps.SetBluetoothVisibility(id == DalrovoEventId.BLUETOOTH_CONNECTED);
                    this.mIViewCloudButtonOps.SetBluetoothButtonVisibility(id == DalrovoEventId.BLUETOOTH_CONNECTED);
                    break;
                case DalrovoEventId.TIMER_TICK:
                    this.ViewOps.HeaderDateTimeRefresh();
                    // Counts only while busy and in Autotest; any other tick resets the count to
                    // 0. Example: 24 qualifying ticks in a row reach AUTOTEST_TIMEOUT, the count
                    // returns to 0 and TimeoutFailureHandler runs. If the sequence breaks at tick
                    // 23, counting starts over.
                    this.mAutotestTicks = (this.ControllerOps.ControllerBusyAtAutotest() && this.ModelMediatorFacade.DalrovoFacade.Common.DeviceState == DeviceState.Autotest) ? this.mAutotestTicks + 1 : 0;
                    if (this.mAutotestTicks >= AUTOTEST_TIMEOUT)
                    {
                        this.mAutotestTicks = 0;
                        this.mIAutotestTimeout.TimeoutFailureHandler();
                    }
                    break;
                // Far-end tone events are acted on only while mEvtflag_callsetDisabled is true,
                // that is, after TALKSET_OFF or before any talkset event.
                case DalrovoEventId.FAR_END_TONE_ON:
                    if (this.mEvtflag_callsetDisabled)
                    {
                        this.enableToneIfAutotestReady();
                    }
                    break;
                case DalrovoEventId.FAR_END_TONE_OFF:
                    if (this.mEvtflag_callsetDisabled)
                    {
                        this.disableToneIfEnabled();
                    }
                    break;
                case DalrovoEventId.TALKSET_ON:
                case DalrovoEventId.TALKSET_OFF:
                    this.mEvtflag_callsetDisabled = (id == DalrovoEventId.TALKSET_OFF);
                    break;
            }
        }

        /// <summary>
        /// Moves to the home state, blocks this thread for 300 ms with Thread.Sleep, then completes
        /// the set reference as SuccessfulSetReferenceWithCalib through the current ops.
        /// </summary>
        private void goHomeAndCompleteSetReference()
        {
            this.ModelMediatorFacade.StateMachineController.SetCurrentState(UIStates.UISTATE_HOME);
            System.Threading.Thread.Sleep(300);
            this.AutoTestOps.setReferenceCompleted(SetReferenceCompletedE.SuccessfulSetReferenceWithCalib);
        }

        /// <summary>
        /// From the tone-enabled state, goes back to autotest-ready and turns the generator off. On
        /// the tools tone-generator screen it only updates that screen. In other states nothing
        /// changes.
        /// </summary>
        private void disableToneIfEnabled()
        {
            if (this.ModelMediatorFacade.StateMachineController.GetCurrentState() == UIStates.UISTATE_TONEENABLED)
            {
                this.ModelMediatorFacade.StateMachineController.SetCurrentState(UIStates.UISTATE_AUTOTESTREADY);
                this.ModelMediatorFacade.ToneGeneratorOps.SetToneEnableStatus(false);
            }
            else if (this.ModelMediatorFacade.StateMachineController.GetCurrentState() == UIStates.TOOLS_TONEGEN)
            {
                mIViewToneOps.UpdateToolsToneGenGui(false);
            }
        }

        /// <summary>
        /// The tone is turned on only from the autotest-ready state, which then moves to the
        /// tone-enabled state; in any other state FAR_END_TONE_ON has no effect.
        /// </summary>
        private void enableToneIfAutotestReady()
        {
            if (this.ModelMediatorFacade.StateMachineController.GetCurrentState() == UIStates.UISTATE_AUTOTESTREADY)
            {
                this.ModelMediatorFacade.StateMachineController.SetCurrentState(UIStates.UISTATE_TONEENABLED);
                this.ModelMediatorFacade.ToneGeneratorOps.SetToneEnableStatus(true);
            }
        }
    }
}
