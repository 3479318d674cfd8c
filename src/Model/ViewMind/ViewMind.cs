/*
 * Holds the view-side state and display data for autotests: the current UI state, the result being
 * shown, and the text rows, wiremap picture and locator distance derived from a SigmaTestResult.
 * StateMachineController stores the state and asks the master view to repaint.
 * TestResultsContainer keeps one result per origin under a lock, and the GUI strategy reads the
 * Local one. Each display-result subclass adds type-specific rows, which CreateKeyPairListMargins
 * then prefixes with a label row and extends with measured values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Sigma.Model.Communications;
using Sigma.Model.Data;
using Sigma.Model.Interfaces;
using Sigma.Model.Localization;
using Sigma.Model.Rules;
using Sigma.Model.Utilities;
using Sigma.View;

namespace Sigma.Model.ViewMind
{
	public enum UIStates
	{
		/// <summary>
		/// MainForm.ForceRefresh treats the four TouchLens_ states as summary screens.
		/// </summary>
		INVALID, NONE_SELECTED, UISTATE_HOME, UISTATE_AUTOTESTREADY, UISTATE_AUTOTESTING, FAILURE_T_ERROR, UISTATE_WIREMAP, UISTATE_TONEENABLED,
		TOOLS_TONEGEN, TouchLens_Summary, TouchLens_CopperSingleSummary, TouchLens_FiberNetworkLimit, TouchLens_BackToHomeAutotestSummary
	}

	public enum AutotestMenuStrategyE { SUMMARY_PAGE, WIREMAP }

	public class SubMindCopperData
	{
		public bool shouldgoToWiremapPage;
	}

	public class AutoTestUiMindData
	{
		public AutotestMenuStrategyE strategy;
		public ResultType overallResult;
		public SubMindCopperData subMindCopperData = new SubMindCopperData();
		public bool shouldgoToSummaryResult;
		public bool isFileBased;

		public static AutoTestUiMindData GetContainer()
		{
			return new AutoTestUiMindData();
		}
	}

	public static class DisplaySwitcherViewMind
	{
		/// <summary>
		/// A Copper unit accepts only Copper. A Fiber unit accepts anything GetTestTypeGroup maps
		/// to Fiber, InspectionProbe included. Any other boot type accepts only MPO and
		/// InspectionProbe.
		/// </summary>
		public static bool CanSwitchBasedFromUnitInfoBootupType(UnitInfoOnBootUp b, TestType currTestType)
		{
			switch (b)
			{
			case UnitInfoOnBootUp.Copper:
				return currTestType == TestType.Copper;
			case UnitInfoOnBootUp.Fiber:
				return GetTestTypeGroup(currTestType) == TestTypeGroup.Fiber;
			default:
				return currTestType == TestType.MPO || currTestType == TestType.InspectionProbe;
			}
		}

		public static string GetStringBasedFromUnitInfoAndSelectedTestType(LanguageMgrController languageMgr, UnitInfoOnBootUp b, TestType currTestType)
		{
			// An empty string means the switch is allowed. Otherwise the localized text is
			// formatted with the boot type as argument 0 and the test type as argument 1.
			return CanSwitchBasedFromUnitInfoBootupType(b, currTestType) ? string.Empty :
				string.Format(languageMgr.GetString(LanguageKey.StTestTypeNotSupportedLoc), b, currTestType);
		}

		public static TestTypeGroup GetTestTypeGroup(TestType t)
		{
			// Every type other than Copper and MPO falls into the Fiber group.
			return (t == TestType.Copper) ? TestTypeGroup.Copper : (t == TestType.MPO) ? TestTypeGroup.MPO : TestTypeGroup.Fiber;
		}
	}

	public abstract class ABaseAutotestDisplayResults
	{
		public AutoTestUiMindData autoTestUiMindData;
		public List<KeyValuePair<string, string>> KeyPairList = new List<KeyValuePair<string, string>>();
		public ResultType OverallResult;

		/// <summary>
		/// Implementations add their own rows to pairs, set values, and return the overall verdict.
		/// </summary>
		protected abstract ResultType protPrepare(SigmaTestResult result, List<KeyValuePair<string, string>> pairs, out List<MeasuredValue> values);

		public void CreateKeyPairListMargins(SigmaTestResult result, bool withValues, bool withMargins, TestRules rules)
		{
			var pairs = new List<KeyValuePair<string, string>>();
			List<MeasuredValue> values;
			OverallResult = protPrepare(result, pairs, out values);
			// The label row is inserted at index 0 after the subclass rows, so it is always first.
			// For example, label A001 with a passing result gives ("Label A001", "PASS").
			pairs.Insert(0, new KeyValuePair<string, string>("Label " + result.autotestInfoCommonManaged.CableLabel, OverallResult.ToString().ToUpper()));
			foreach (var v in values)
			{
				// With both flags set, a result of Pass with value 12.3 and margin 3.2 reads "Pass
				// 12.30  margin 3.20".
				var text = v.Result.ToString();
				if (withValues)
				{
					text += "  " + v.Value.ToString("0.00");
				}
				if (withMargins)
				{
					text += "  margin " + v.Margin.ToString("0.00");
				}
				// The 3 dB note goes only on the return loss row, and only when rules are given
				// with the flag set.
				if (rules != null && rules.ThreeDbRuleApplied && v.Name == SigmaTestResultUtilityCopper.ReturnLoss)
				{
					text += "  (3 dB rule)";
				}
				pairs.Add(new KeyValuePair<string, string>(v.Name, text));
			}
			// The list is replaced whole, not appended to, so each call shows only the current
			// result.
			KeyPairList = pairs;
		}
	}

	public class AutotestDisplayResultsCopperV1 : ABaseAutotestDisplayResults
	{
		protected override ResultType protPrepare(SigmaTestResult result, List<KeyValuePair<string, string>> pairs, out List<MeasuredValue> values)
		{
			var s = result.cuTestResultFullManaged.SummaryResults;
			pairs.Add(new KeyValuePair<string, string>("Wiremap", s.WiremapResult.ToString()));
			values = s.Values;
			return s.ResultOverAll;
		}
	}

	public class AutotestDisplayResultsFiberV1 : ABaseAutotestDisplayResults
	{
		protected override ResultType protPrepare(SigmaTestResult result, List<KeyValuePair<string, string>> pairs, out List<MeasuredValue> values)
		{
			var r = result.fxTestResultFullManaged;
			foreach (var n in r.fiber_test_result_Detail.Results)
			{
				// Only a limit with index 1 shows its verdict; any other index shows "not active".
				pairs.Add(new KeyValuePair<string, string>("Network " + n.limit_name, (n.limitIdx == 1) ? n.result.ToString() : "not active"));
			}
			values = r.fiber_test_result_summary.Values;
			return r.fiber_test_result_summary.overallResult;
		}
	}

	public class AutotestDisplayResultsMPOV1 : ABaseAutotestDisplayResults
	{
		protected override ResultType protPrepare(SigmaTestResult result, List<KeyValuePair<string, string>> pairs, out List<MeasuredValue> values)
		{
			// MPO adds no rows of its own; each channel becomes a value row.
			values = result.mpoTestResultFullManaged.Channels;
			return result.mpoTestResultFullManaged.overallResult;
		}
	}

	public class StateMachineController
	{
		private UIStates mCurrentState = UIStates.UISTATE_AUTOTESTREADY;

		public IViewMasterView MasterView;

		/// <summary>
		/// Any state is accepted without checking the transition. The repaint happens only once a
		/// master view is attached.
		/// </summary>
		public void SetCurrentState(UIStates s, bool fromController = true, bool animate = false)
		{
			mCurrentState = s;
			if (MasterView != null)
			{
				MasterView.ForceRefresh();
			}
		}

		public UIStates GetCurrentState()
		{
			return mCurrentState;
		}
	}

	public class TestViewMind
	{
		public TestType TestType { get; set; }
	}

	public class TestResultsContainer
	{
		private readonly Dictionary<TestResultContainerOriginE, SigmaTestResult> mResults = new Dictionary<TestResultContainerOriginE, SigmaTestResult>();

		public void SetTestResult(TestResultContainerOriginE origin, SigmaTestResult r)
		{
			// Every read and write goes through this lock on the dictionary.
			lock (mResults)
			{
				mResults[origin] = r;
			}
		}

		public SigmaTestResult GetTestResult(TestResultContainerOriginE origin)
		{
			lock (mResults)
			{
				SigmaTestResult r;
				// An origin that has never been set returns null.
				mResults.TryGetValue(origin, out r);
				return r;
			}
		}
	}

	public class LocatorViewMind
	{
		/// <summary>
		/// NaN means the result had no length value.
		/// </summary>
		public float PeakDistanceM = float.NaN;

		public void LocatorPeakFromData(SigmaTestResult r)
		{
			// Matches the value name exactly, including the unit suffix.
			var length = r.cuTestResultFullManaged.SummaryResults.Values.Find(v => v.Name == "Length (m)");
			PeakDistanceM = (length == null) ? float.NaN : length.Value;
		}
	}

	public class AutotestDataToGuiStrategy : IStrategyAutotestDataToGui
	{
		private TestResultsContainer mContainer;
		public readonly AutotestMenuStrategyE Strategy;

		public AutotestDataToGuiStrategy(TestResultsContainer c, AutotestMenuStrategyE s)
		{
			mContainer = c;
			Strategy = s;
		}

		public SigmaTestResult GetSigmaTestResult()
		{
			// Always reads the Local result, whichever Strategy this instance holds.
			return mContainer.GetTestResult(TestResultContainerOriginE.Local);
		}
	}

	public class StrategyAutotestDataToGuiManager : IStrategyAutotestDataToGuiManager
	{
		private TestResultsContainer mContainer;

		public StrategyAutotestDataToGuiManager(TestResultsContainer c)
		{
			mContainer = c;
			// Starts on the summary page; ChangeStrategy swaps in a new strategy object rather
			// than mutating the old one.
			ChangeStrategy(AutotestMenuStrategyE.SUMMARY_PAGE);
			WiremapBitmapManager = new WiremapBitmapManager();
		}

		public void ChangeStrategy(AutotestMenuStrategyE s)
		{
			IStrategyAutotestDataToGui = new AutotestDataToGuiStrategy(mContainer, s);
		}

		public IStrategyAutotestDataToGui IStrategyAutotestDataToGui { get; private set; }

		public WiremapBitmapManager WiremapBitmapManager { get; private set; }
	}

	public class WiremapBitmapManager
	{
		public Bitmap WiremapBitmap;

		public void CreateBitMapAndAssignToMembers(SigmaTestResult r, LengthUnit unit)
		{
			var s = r.cuTestResultFullManaged.SummaryResults;
			var b = new Bitmap(260, 220);
			using (var g = Graphics.FromImage(b))
			using (var font = new Font(FontFamily.GenericSansSerif, 9f))
			{
				g.Clear(Color.White);
				// Pins 1 to 8 are drawn on rows 20 pixels apart, so FarEndPins is indexed from 1
				// to 8. A pin wired straight through gets a green line. A crossed pin gets a red
				// line to its far pin's row; for example, pin 3 to far pin 6 draws from (30,60) to
				// (225,120).
				for (int pin = 1; pin <= 8; pin++)
				{
					int y = pin * 20;
					int far = s.FarEndPins[pin];
					g.DrawString(pin.ToString(), font, Brushes.Black, 10, y - 7);
					g.DrawString(pin.ToString(), font, Brushes.Black, 235, y - 7);
					using (var pen = new Pen((far == pin) ? Color.Green : Color.Red, 2))
					{
						// A far pin of 0 is drawn as a short red stub that ends short of the far
						// side.
						if (far == 0)
						{
							g.DrawLine(pen, 30, y, 80, y);
						}
						else
						{
							g.DrawLine(pen, 30, y, 225, far * 20);
						}
					}
				}
				var length = s.Values.Find(v => v.Name == "Length (m)");
				if (length != null)
				{
					// Metres are multiplied by 3.28084 for feet, so 10 m shows "32.8 ft".
					var text = (unit == LengthUnit.Feet) ? (length.Value * 3.28084f).ToString("0.0") + " ft" : length.Value.ToString("0.0") + " m";
					g.DrawString("Length " + text, font, Brushes.Black, 10, 190);
				}
				g.DrawString("Wiremap " + s.WiremapResult, font, (s.WiremapResult == ResultType.Pass) ? Brushes.Green : Brushes.Red, 130, 190);
			}
			// Published only after drawing ends, so readers never see a half-drawn bitmap.
			WiremapBitmap = b;
		}
	}

	public class RemoteViewDataTransferController
	{
		public RemoteViewData LastRemoteViewData;

		public void UpdateRemoteViewData(RemoteViewData data, bool fromLocalUnit)
		{
			// MainForm lists the overview of the last data received.
			LastRemoteViewData = data;
		}
	}
}
