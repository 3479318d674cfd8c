/*
 * Reconfigures the controller for the copper, fiber or MPO test group by replacing, together, its
 * display-results object, data-display ops, autotest ops and timeout controller. The facade
 * creates one DisplaySwitcherV1 that remembers the current group, so switching to the group
 * already active does nothing. For fiber and MPO the device facade's Common object is also
 * replaced, but only when a DalrovoFacade exists.
 */
using Sigma.Model.Data;
using Sigma.Model.ViewMind;
using Sigma.Model.FiberWare;

namespace Sigma.Controller
{
	public class InterfaceSwitchingManagerFacade
	{
		IDisplaySwitcher mIDisplaySwitcher;

		public InterfaceSwitchingManagerFacade (AbstractGenericActionController a)
		{
			mIDisplaySwitcher = new DisplaySwitcherV1 (a);
		}

		public IDisplaySwitcher DisplaySwitcher
		{
			get { return mIDisplaySwitcher;}
		}
	}

	class DisplaySwitcherV1 : IDisplaySwitcher
	{
		/// <summary>
		/// Starts at the enum's default value, so a first Switch to that value returns early and
		/// installs nothing.
		/// </summary>
		TestTypeGroup mTestTypeGroup;
		AbstractGenericActionController mAbstractActionController;

		public DisplaySwitcherV1(AbstractGenericActionController a) 
		{
			mAbstractActionController = a;
		}

		public TestTypeGroup GetCurrentTestTypeGroup ()
		{
			return mTestTypeGroup; 
		}

		public void Switch(TestTypeGroup t)
		{
			// Returning early keeps the existing ops objects, and any state they hold, when the
			// group is unchanged.
			if (t == mTestTypeGroup) {
				return;
			}
			// The group is recorded before the switch, so a value outside the three cases is
			// remembered while the previous objects stay installed.
			mTestTypeGroup = t;

			switch (t) 
			{
			case TestTypeGroup.Copper:
				mAbstractActionController.AutotestDisplayResults = new AutotestDisplayResultsCopperV1 ();
				mAbstractActionController.AutoTestDataDisplayOps = new AutoTestDataDisplayCopperOpsV1 (mAbstractActionController);
				// A single ops instance serves as both AutoTestOps and AutotestTimeoutController,
				// so the two roles share one object's state.
				var copperOps = new AbstractGenericActionController.CopperAutotestControllerOps (mAbstractActionController);

				mAbstractActionController.AutoTestOps = copperOps;
				mAbstractActionController.AutotestTimeoutController = copperOps; 

				break;

			case TestTypeGroup.Fiber:			
				mAbstractActionController.AutotestDisplayResults = new AutotestDisplayResultsFiberV1 ();
				mAbstractActionController.AutoTestDataDisplayOps = new AutoTestDataDisplayOpsFiberV1 (mAbstractActionController);
				var fiberOps = new AbstractGenericActionController.FiberAutotestControllerOps (mAbstractActionController);

				mAbstractActionController.AutoTestOps = fiberOps;
				mAbstractActionController.AutotestTimeoutController = fiberOps;

				if (mAbstractActionController.ModelMediatorFacade.DalrovoFacade != null) {
					mAbstractActionController.ModelMediatorFacade.DalrovoFacade.Common = new FiberWareFx ();
				} 
				break;

			case TestTypeGroup.MPO:
				mAbstractActionController.AutotestDisplayResults = new AutotestDisplayResultsMPOV1 ();
				mAbstractActionController.AutoTestDataDisplayOps = new AutoTestDataDisplayOpsMPOV1 (mAbstractActionController);
				var mpoOps = new AbstractGenericActionController.MPOAutotestControllerOps (mAbstractActionController);

				mAbstractActionController.AutoTestOps = mpoOps;
				mAbstractActionController.AutotestTimeoutController = mpoOps;

				if (mAbstractActionController.ModelMediatorFacade.DalrovoFacade != null) {
					mAbstractActionController.ModelMediatorFacade.DalrovoFacade.Common = new FiberWareMPO ();
				}
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// The group switch runs first; labeling validation is replaced only for a real test type,
		/// so TestType.None keeps the current validation.
		/// </summary>
		public void Switch (TestTypeGroup t, TestType testType)
		{
			Switch (t);

			if (testType != TestType.None) {				
				mAbstractActionController.LabelingValidation = Sigma.Model.Mediator.LabelingValidationFactory.GetLabelingValidation (testType);
			}
		}

		public bool CanSwitchBasedFromUnitInfoBootupType (UnitInfoOnBootUp b, TestType currTestType)
		{
			return DisplaySwitcherViewMind.CanSwitchBasedFromUnitInfoBootupType (b, currTestType);
		}

		public string GetStringBasedFromUnitInfoAndSelectedTestType  (UnitInfoOnBootUp b, TestType currTestType)
		{
			return DisplaySwitcherViewMind.GetStringBasedFromUnitInfoAndSelectedTestType (mAbstractActionController.ModelMediatorFacade.LanguageMgrController, b, currTestType);
		}
	}
}
