/*
 * Defines the enumerations shared by the model, several of which give a second name to the same
 * value, such as NE equal to Copper in TestType. Because aliases share a number, turning an
 * aliased value into text may give either name, and parsing either name yields the same value.
 * Some enums are matched by name against text: DalrovoEventId against device event names,
 * UnitInfoOnBootUp and FarEndDeviceState against unit properties. Renaming a member therefore
 * changes which text is accepted.
 */
namespace Sigma.Model.Data
{
	/// <summary>
	/// Values run None 0, Copper 1 (NE), fxMultimode 2 (FX), fxSinglemode 3 (FX_S), fxSinglemodeAPC
	/// 4, F_IL 5, MPO 6 (F_X5), InspectionProbe 7 (IP).
	/// </summary>
	public enum TestType { None, Copper, NE = Copper, fxMultimode, FX = fxMultimode, fxSinglemode, FX_S = fxSinglemode, fxSinglemodeAPC, F_IL, MPO, F_X5 = MPO, InspectionProbe, IP = InspectionProbe }

	public enum TestTypeGroup { None, Copper, NETWORK = Copper, Fiber, FIBER = Fiber, MPO }

	public enum UnitInfoOnBootUp { Copper, Fiber, MPO }

	/// <summary>
	/// SigmaCommV1 raises SIGMA_MESSAGE_RECEIVED by name, and DalrovoFacade.Attach forwards only
	/// event names that parse to a member here.
	/// </summary>
	public enum DalrovoEventId
	{
		TEST_COMPLETE, AUTOTEST_STARTED, AUTOTEST_CANCELLED, AUTOTEST_ERROR, RQuickTestFiberAdapterSerialMismatch,
		SET_IP_REFERENCE, FAR_END_CONNECTED, SIGMA_MESSAGE_RECEIVED, BATTERY_LEVEL_CHANGED, BLUETOOTH_CONNECTED, BLUETOOTH_DISCONNECTED,
		TIMER_TICK, FAR_END_TONE_ON, FAR_END_TONE_OFF, TALKSET_ON, TALKSET_OFF,
		SETREF_SuccessfulSetReference, SETREF_UnsuccessfulSetReferenceWithoutCalib, SETREF_UnsuccessfulSetReferenceWithoutCalibFromLocal,
		SETREF_UnsuccessfulSetReferenceWithCalib, SETREF_SuccessfulSetReferenceWithCalib, SETREF_SetReferenceAbortedWithCalib,
		SETREF_SetReferenceFailed_Itself, SETREF_SetReferenceSucceeded, SETREF_SetReferenceFailed_Remote, SETREF_JumperIsOpenOnRemote, SETREF_JumperIsOpenOnLocal
	}

	/// <summary>
	/// v1GenTwo shares its value with Autotest, and Sc1Tc shares its value with Wiremap.
	/// </summary>
	public enum DeviceState { NoneSelected, Autotest, v1GenTwo = Autotest, Wiremap, Sc1Tc = Wiremap, SetReference, Survey, MapSettings }

	public enum LanguageID { English }

	public enum KeyboardMode { Alphanumeric, Numeric }

	public enum SaveFromE { Summary, Wiremap }

	public enum ResultType { Pass, Fail }

	public enum TestLimitGrade { N_A, PassFailLimits, Multimode_62_1_OM1, Multimode_50_OM2, Multimode_300m_OM3, Multimode_400m_OM4, Multimode_550m_OM5, Singlemode_PureSilica, Singlemode_OSx_OS1, Singlemode_OSx_OS2 }

	public enum LengthUnit { Meter, Feet }

	public enum AutoTestInitiator { UnKnown, RearCopper, LocalUltrasound, RemoteCopper, LocalFiber, IL, RemoteFiber, PC, IP, LocalMpo }

	public enum SetReferenceCompletedE
	{
		SuccessfulSetReference, UnsuccessfulSetReferenceWithoutCalib, UnsuccessfulSetReferenceWithoutCalibFromLocal, UnsuccessfulSetReferenceWithCalib,
		SuccessfulSetReferenceWithCalib, SetReferenceAbortedWithCalib, SetReferenceFailed_Itself, SetReferenceSucceeded, SetReferenceFailed_Remote,
		JumperIsOpenOnRemote, JumperIsOpenOnLocal
	}

	public enum AutoTestType
	{
		PerformTestFullEnd2End, PerformCopperAutoTest, PerformUltrasoundAutotestLocator, PerformAutotestFarEndMode, PerformRemoteCopperAutotestFarEndModeInitiatedByLocal,
		PerformFiberAutotestSliceAndDice, PerformFiberIL, PerformFiberPC, PerformInspectionProbeOverlayCapture, PerformMpoIl
	}

	public enum SynelorError { NoProblemoSennor }

	/// <summary>
	/// Member names are written to the device's Led setting as text.
	/// </summary>
	public enum WireXpertLedEnum { RED_LED, GREEN_LED }

	public enum CalDirection { LOCAL_ONLY, LOCAL, MPO }

	public enum FarEndDeviceState { NotConnected, WiremapMode, AutotestMode }

	public enum CableConnectorType { TwistedPair, MultiModeFiber, SingleModeFiber, MPO }

	public enum FiberCableType { MultiMode, SingleMode }

	public enum MPOCableType { MultiMode }

	public enum FiberCableGradeType { Noetest, OM1, OM2, OM3, OM4, OM3p, PureSM, OS1, OS2 }

	public enum TestMethod { Bi }

	public enum RxMethod { Remote }

	public enum CrossOverE { None, Crossover_2Pair }

	public enum WavelengthType { e850nm, e1300nm }

	public enum TestResultContainerOriginE { Local }
}
