/*
 * Supplies the cable label for the next saved test and decides which screen follows an autotest.
 * Labels come either from the stored settings, advanced by NextLabel, or from a label file whose
 * finished entries are recorded in a companion ".done" file. LabelManagerController chooses
 * between the two from the FileBased flag. The validation classes turn a result into
 * AutoTestUiMindData, with each subclass choosing the sub-result that supplies the overall
 * verdict.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sigma.Model.Data;
using Sigma.Model.Settings;
using Sigma.Model.Utilities;
using Sigma.Model.ViewMind;

namespace Sigma.Model.Labeling
{
	[Serializable]
	public class LabelSettingsData
	{
		public bool FileBased;
		public string CurrentLabel = "A001";
		public string LabelFile = "labels.txt";
		/// <summary>
		/// Each character of this string acts as a separator when it is passed as the filter to
		/// GetCableHierarchy.
		/// </summary>
		public string HierarchyFilter = "-";
		public bool AutoSave;

		public bool IsFileBasedLabeling()
		{
			return FileBased;
		}

		public bool IsMemoryBasedLabeling()
		{
			return !FileBased;
		}
	}

	public class FileBasedLabelListDoneData
	{
		public string HierarchyFilter;
	}

	public class FileBasedLabelList
	{
		private readonly string mStatusFile;
		public readonly List<string> Labels = new List<string>();
		public readonly Dictionary<string, string> Status = new Dictionary<string, string>();

		public FileBasedLabelList(string labelFile)
		{
			// For example, labels.txt is tracked in labels.txt.done.
			mStatusFile = labelFile + ".done";
			if (File.Exists(labelFile))
			{
				// A missing label file gives an empty list; lines are trimmed and blank ones
				// dropped.
				Labels.AddRange(File.ReadAllLines(labelFile).Select(l => l.Trim()).Where(l => l.Length > 0));
			}
			if (File.Exists(mStatusFile))
			{
				foreach (var line in File.ReadAllLines(mStatusFile))
				{
					// Keyed by the text before the first ';', so a later line for the same label
					// overwrites an earlier one. The whole line is kept as the value.
					Status[line.Split(';')[0]] = line;
				}
			}
		}

		public string CurrentLabel
		{
			// This is the first listed label that has no status entry yet. It is empty once every
			// label is done or when the list is empty.
			get { return Labels.FirstOrDefault(l => !Status.ContainsKey(l)) ?? string.Empty; }
		}

		public bool IsPassed(ResultType r)
		{
			return r == ResultType.Pass;
		}

		public void UpdateStatus(string label, bool passed, TestLimitGrade grade, TestType testType)
		{
			// Writes a line such as "A001;Pass;<grade>;Copper". Because the label now has an
			// entry, CurrentLabel moves past it. The whole status file is rewritten on each
			// update.
			Status[label] = string.Join(";", label, passed ? "Pass" : "Fail", grade, testType);
			File.WriteAllLines(mStatusFile, Status.Values.ToArray());
		}
	}

	public class LabelManagerController
	{
		private SettingsStore<LabelSettingsData> mStore;
		private string mFolder;
		private FileBasedLabelList mFileBasedLabelList;

		public LabelManagerController(SettingsStore<LabelSettingsData> store, string folder)
		{
			mStore = store;
			mFolder = folder;
		}

		public FileBasedLabelList FileBasedLabelList
		{
			get
			{
				// Built once on first access; a later change to LabelFile in the settings does not
				// reload it.
				if (mFileBasedLabelList == null)
				{
					mFileBasedLabelList = new FileBasedLabelList(Path.Combine(mFolder, mStore.FetchData().LabelFile));
				}
				return mFileBasedLabelList;
			}
		}

		public string GetCurrentTrimmedLabel()
		{
			var d = mStore.FetchData();
			return StringHelper.SafeTrimmer(d.IsFileBasedLabeling() ? FileBasedLabelList.CurrentLabel : d.CurrentLabel);
		}

		/// <summary>
		/// Advances only the stored label. The file-based list advances through UpdateStatus
		/// instead.
		/// </summary>
		public void IncrementLabel()
		{
			var d = mStore.FetchData();
			d.CurrentLabel = NextLabel(StringHelper.SafeTrimmer(d.CurrentLabel));
			mStore.PushDataToMemoryAndFile(d);
		}

		/// <summary>
		/// Increments the trailing run of digits and keeps its width. Examples: "A001" gives
		/// "A002", "A099" gives "A100", and "A999" gives "A1000" because PadLeft never truncates. A
		/// label with no trailing digit gets "1" appended, so "AB" gives "AB1" and "" gives "1".
		/// </summary>
		public static string NextLabel(string label)
		{
			int i = label.Length;
			while (i > 0 && char.IsDigit(label[i - 1]))
			{
				i--;
			}
			if (i == label.Length)
			{
				return label + "1";
			}
			var digits = label.Substring(i);
			return label.Substring(0, i) + (long.Parse(digits) + 1).ToString().PadLeft(digits.Length, '0');
		}

		public FileBasedLabelListDoneData GetFilebasedListDoneData()
		{
			return new FileBasedLabelListDoneData { HierarchyFilter = mStore.FetchData().HierarchyFilter };
		}
	}

	public interface IDbHierarchyExtractor
	{
		CableHierarchy GetCableHierarchy(string filter, string label);
	}

	public static class DbHierarchyExtractorFactory
	{
		private class LabelHierarchyExtractor : IDbHierarchyExtractor
		{
			public CableHierarchy GetCableHierarchy(string filter, string label)
			{
				// Splits on any character of the filter and drops empty pieces. For example,
				// "B1-R2--P3" with "-" gives B1, R2, P3. An empty filter makes Split use
				// whitespace as the separator.
				return new CableHierarchy { Levels = label.Split(filter.ToCharArray(), StringSplitOptions.RemoveEmptyEntries) };
			}
		}

		public static IDbHierarchyExtractor GetDefaultDbHierarchyExtractor()
		{
			return new LabelHierarchyExtractor();
		}
	}

	public static class DefaultDataStorageProvider
	{
		public static CableHierarchy Factory_GetCableHierarchy()
		{
			return new CableHierarchy();
		}
	}

	public abstract class ABaseLabelingValidation
	{
		protected abstract ResultType protOverallResult(SigmaTestResult r);

		protected virtual bool protWiremapFailed(SigmaTestResult r)
		{
			return false;
		}

		/// <summary>
		/// The wiremap page and the summary are mutually exclusive. Subclasses that do not override
		/// protWiremapFailed always go to the summary.
		/// </summary>
		public AutoTestUiMindData GetValidationAfterAutotest(SigmaTestResult r)
		{
			var m = AutoTestUiMindData.GetContainer();
			m.overallResult = protOverallResult(r);
			m.subMindCopperData.shouldgoToWiremapPage = protWiremapFailed(r);
			m.shouldgoToSummaryResult = !m.subMindCopperData.shouldgoToWiremapPage;
			// Label settings are read fresh from SettingsFolder.Path on every call.
			m.isFileBased = new SettingsStore<LabelSettingsData>(SettingsFolder.Path).FetchData().IsFileBasedLabeling();
			return m;
		}
	}

	public class CopperLabelingValidation : ABaseLabelingValidation
	{
		protected override ResultType protOverallResult(SigmaTestResult r)
		{
			return r.cuTestResultFullManaged.SummaryResults.ResultOverAll;
		}

		protected override bool protWiremapFailed(SigmaTestResult r)
		{
			return r.cuTestResultFullManaged.SummaryResults.WiremapResult != ResultType.Pass;
		}
	}

	public class FiberLabelingValidation : ABaseLabelingValidation
	{
		protected override ResultType protOverallResult(SigmaTestResult r)
		{
			// An inspection probe result, when present, takes precedence over the fiber summary.
			return (r.ipTestResultFullManaged != null) ? r.ipTestResultFullManaged.overallResult : r.fxTestResultFullManaged.fiber_test_result_summary.overallResult;
		}
	}

	public class MPOLabelingValidation : ABaseLabelingValidation
	{
		protected override ResultType protOverallResult(SigmaTestResult r)
		{
			return r.mpoTestResultFullManaged.overallResult;
		}
	}
}
