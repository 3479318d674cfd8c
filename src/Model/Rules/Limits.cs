/*
 * Reads the limits XML file into a root element that is loaded lazily, and serves named limit
 * entries by kind, reading attribute values as floats. The copper and fiber loaders reread the
 * file on request. The fiber loader also compares the saved list of network limit names with the
 * file's Network entries and writes the list back when they differ. Fiber limit operations copy a
 * named Fiber entry into a FiberLimit, with losses scaled to hundredths. Small helpers map copper
 * result bits to a UI state, pull rules from a test result and check a far-end pin map for
 * straight-through wiring.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Sigma.Model.Data;
using Sigma.Model.Mediator;
using Sigma.Model.ViewMind;

namespace Sigma.Model.Rules
{
	[Serializable]
	public class TestRules
	{
		/// <summary>
		/// Set by the copper rule update when the 3 dB rule is enabled and insertion loss is under
		/// 3 dB; in that case the return-loss result is forced to pass.
		/// </summary>
		public bool ThreeDbRuleApplied;
	}

	public static class LimitFile
	{
		/// <summary>
		/// Root of the parsed file. It stays null until Load runs, either when called directly or
		/// on the first lookup through prvElements.
		/// </summary>
		private static XElement mRoot;

		/// <summary>
		/// The path is resolved against the application base directory, so it does not depend on
		/// the process working directory.
		/// </summary>
		public static string FilePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Limits", "SigmaLimits.xml");

		public static void Load()
		{
			// Replaces any earlier root, so calling this again rereads the file from disk;
			// XElement.Load throws if the file is missing or is not valid XML.
			mRoot = XElement.Load(FilePath);
		}

		private static IEnumerable<XElement> prvElements(string kind)
		{
			if (mRoot == null)
			{
				Load();
			}
			return mRoot.Elements(kind);
		}

		/// <summary>
		/// Returns the first child of the given kind whose Name attribute equals name, or null when
		/// none matches. An element without a Name attribute casts to null and so matches only a
		/// null name.
		/// </summary>
		public static XElement Find(string kind, string name)
		{
			return prvElements(kind).FirstOrDefault(e => (string)e.Attribute("Name") == name);
		}

		/// <summary>
		/// Builds a new list of the Network elements, in file order, on every read.
		/// </summary>
		public static List<XElement> Networks
		{
			get { return prvElements("Network").ToList(); }
		}

		/// <summary>
		/// The explicit float conversion parses the attribute text and throws when the attribute is
		/// absent or not a number.
		/// </summary>
		public static float Value(XElement e, string attribute)
		{
			return (float)e.Attribute(attribute);
		}
	}

	public abstract class ABaseLimitLoader
	{
		protected SigmaModelMediatorFacade mFacade;

		protected ABaseLimitLoader(SigmaModelMediatorFacade f)
		{
			mFacade = f;
		}

		public abstract void LoadLimitFile();
	}

	public static class CopperUtilities
	{
		/// <summary>
		/// Bit flags combined in copperResultParameters: 1 is wiremap, 2 is length and 4 is
		/// transmission.
		/// </summary>
		public const int WiremapParameter = 1, LengthParameter = 2, TransmissionParameters = 4;

		/// <summary>
		/// Masks off the wiremap bit and picks the wiremap screen only when no other bit remains.
		/// For example, 1 gives wiremap, while 1|4 = 5 gives the summary.
		/// </summary>
		public static UIStates GetUiStateForDataDisplay(int copperResultParameters)
		{
			return (copperResultParameters & ~WiremapParameter) == 0 ? UIStates.UISTATE_WIREMAP : UIStates.TouchLens_Summary;
		}
	}

	public static class SigmaTestResultUtility
	{
		public static TestRules getRulesFromSigmaTestResult(SigmaTestResult r)
		{
			// Returns null when the result holds no copper data.
			return (r.cuTestResultFullManaged == null) ? null : r.cuTestResultFullManaged.SummaryResults.Rules;
		}
	}
}

namespace Sigma.Model.Copperware
{
	using Sigma.Model.Rules;

	public class CopperLimitLoader : ABaseLimitLoader
	{
		public CopperLimitLoader(SigmaModelMediatorFacade f) : base(f)
		{
		}

		public override void LoadLimitFile()
		{
			LimitFile.Load();
		}
	}
}

namespace Sigma.Model.FiberWare
{
	using Sigma.Model.Rules;
	using Sigma.Model.Unmanaged;
	using Sigma.Model.Utilities;

	public class FiberLimitLoader : ABaseLimitLoader
	{
		public FiberLimitLoader(SigmaModelMediatorFacade f) : base(f)
		{
		}

		public override void LoadLimitFile()
		{
			LimitFile.Load();
			var cse = mFacade.ManagedTestSetting.FetchData();
			var saved = cse.TestSettingsFx.fiberLimitSaved;
			// Collects the file's Network names in file order, so a change of order alone also
			// counts as a difference.
			var names = LimitFile.Networks.Select(e => (string)e.Attribute("Name")).ToArray();
			// On a mismatch, the indices are reset to 0..n-1 and every network is marked active;
			// three networks give idx {0,1,2} and {true,true,true}. The settings are written only
			// when something changed.
			if (!names.SequenceEqual(saved.fiber_network_limit))
			{
				saved.fiber_network_limit = names;
				saved.fiber_network_limit_idx = Enumerable.Range(0, names.Length).ToArray();
				saved.lstIsLimitActive = Enumerable.Repeat(true, names.Length).ToArray();
				mFacade.ManagedTestSetting.PushDataToMemoryAndFile(cse);
			}
		}
	}

	public static class FiberDictionary
	{
		public static bool IsMMProbe(string probeType)
		{
			return probeType == "MM";
		}
	}

	public class FiberLimitOps
	{
		public void ChangeFiberTestLimit(ref FiberLimit fiberLimit, string probeType, string limitName)
		{
			var e = LimitFile.Find("Fiber", limitName);
			// An unknown limit name leaves fiberLimit untouched.
			if (e == null)
			{
				return;
			}
			// Losses are stored as rounded hundredths of a dB, so Loss1 3.5 becomes 350. Only the
			// MM pair or the SM pair, chosen by the probe type, is written.
			var loss1 = (short)ConversionUtility.RoundFloatToInt(LimitFile.Value(e, "Loss1"), 100);
			var loss2 = (short)ConversionUtility.RoundFloatToInt(LimitFile.Value(e, "Loss2"), 100);
			if (FiberDictionary.IsMMProbe(probeType))
			{
				fiberLimit.lossPerKmLimitLambda1MM = loss1;
				fiberLimit.lossPerKmLimitLambda2MM = loss2;
			}
			else
			{
				fiberLimit.lossPerKmLimitLambda1SM = loss1;
				fiberLimit.lossPerKmLimitLambda2SM = loss2;
			}
			// MaxLength is truncated toward zero, not rounded.
			fiberLimit.lengthLimit = (int)LimitFile.Value(e, "MaxLength");
		}

		public bool EnableLengthLimitUi(string limitName)
		{
			var e = LimitFile.Find("Fiber", limitName);
			// True only when the named Fiber entry exists and its MaxLength is positive.
			return e != null && LimitFile.Value(e, "MaxLength") > 0;
		}
	}

	public static class FiberLimitOpsFactory
	{
		public static readonly FiberLimitOps DefaultFiberLimitOps = new FiberLimitOps();
	}
}

namespace Xport.APIs.PostProcessingModule
{
	public static class CopperPostProcessing
	{
		/// <summary>
		/// Identity map for pins 1 to 8; index 0 is never compared.
		/// </summary>
		private static int[] mStraightThroughPins;

		public static void initLookupTables()
		{
			mStraightThroughPins = new int[9];
			for (int pin = 1; pin <= 8; pin++)
			{
				mStraightThroughPins[pin] = pin;
			}
		}

		/// <summary>
		/// True only when every far-end pin i from 1 to 8 equals i, so a map with pins 3 and 6
		/// swapped gives false. farEndPins needs at least nine entries, and the lookup table is
		/// built on the first call.
		/// </summary>
		public static bool IsStraightThrough(int[] farEndPins)
		{
			if (mStraightThroughPins == null)
			{
				initLookupTables();
			}
			for (int pin = 1; pin <= 8; pin++)
			{
				if (farEndPins[pin] != mStraightThroughPins[pin])
				{
					return false;
				}
			}
			return true;
		}
	}
}
