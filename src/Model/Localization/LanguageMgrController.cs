/*
 * Maps each LanguageKey to its English display text through one static table shared by all
 * instances.
 */
using System.Collections.Generic;

namespace Sigma.Model.Localization
{
	public enum LanguageKey
	{
		StSetReferenceInProgressLoc, IncorrectAdapterLoc, SetReferenceSucceededLoc, StFailedLoc, StSetReferenceSuccessLoc, StCheckJumperLoc,
		StPowerMeterSanityReadingLowLoc, IlmLocate, StSigmaDuplicateLabelOtherEndQueryLoc, SCREEN_AUTOTEST_LABEL_FINISH_JOB_MSG,
		SCREEN_AUTOTEST_MENU_FINISH_JOB_MSG, StTestTypeNotSupportedLoc
	}

	public interface IChangeLanguage
	{
	}

	public class LanguageMgrController
	{
		/// <summary>
		/// Holds an entry for each of the twelve keys; a key added to the enum without an entry
		/// here makes GetString throw KeyNotFoundException.
		/// </summary>
		private static readonly Dictionary<LanguageKey, string> mEnglish = new Dictionary<LanguageKey, string>
		{
			{ LanguageKey.StSetReferenceInProgressLoc, "Set reference in progress..." },
			{ LanguageKey.IncorrectAdapterLoc, "Incorrect adapter: connect the remote unit in wiremap mode." },
			{ LanguageKey.SetReferenceSucceededLoc, "Set reference succeeded." },
			{ LanguageKey.StFailedLoc, "Set reference failed." },
			{ LanguageKey.StSetReferenceSuccessLoc, "Set reference successful." },
			{ LanguageKey.StCheckJumperLoc, "Check the reference jumper on the remote unit." },
			{ LanguageKey.StPowerMeterSanityReadingLowLoc, "Power meter reading too low: check the reference jumper." },
			{ LanguageKey.IlmLocate, "Locating the MPO fibers..." },
			{ LanguageKey.StSigmaDuplicateLabelOtherEndQueryLoc, "Label {0} already exists at the other end. Replace it?" },
			{ LanguageKey.SCREEN_AUTOTEST_LABEL_FINISH_JOB_MSG, "Test finished: the local unit saves the result under the next label." },
			{ LanguageKey.SCREEN_AUTOTEST_MENU_FINISH_JOB_MSG, "Test finished: save the result on the local unit." },
			{ LanguageKey.StTestTypeNotSupportedLoc, "A {0} unit cannot run {1} tests." }
		};

		/// <summary>
		/// Returns the text unformatted; entries with {0} or {1} need string.Format from the
		/// caller, as StTestTypeNotSupportedLoc does with a unit type and a test type.
		/// </summary>
		public string GetString(LanguageKey key)
		{
			return mEnglish[key];
		}
	}
}
