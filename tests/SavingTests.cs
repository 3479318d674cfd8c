/*
 * Saves results with the Save button after an autotest. Saving a label again replaces its row, and
 * fiber and MPO results go under the current label. File-based labels record a status line and
 * advance. A database that refuses writes, or is corrupt, gives "Results Not Saved!" and keeps the
 * label.
 */
using System.IO;
using Mono.Data.Sqlite;
using Sigma.Model.ViewMind;
using Xunit;

namespace Sigma.Tests
{
	public class SavingTests
	{
		/// <summary>
		/// Resets to ready so it can run again after a save, then waits for the summary with Save
		/// enabled plus 600 ms more.
		/// </summary>
		private static void prvAutotest(TestUnit u)
		{
			u.Facade.StateMachineController.SetCurrentState(UIStates.UISTATE_AUTOTESTREADY);
			u.Click("Autotest");
			u.WaitFor(() => u.State == UIStates.TouchLens_Summary && u.Form.Controls.Find("Save", true)[0].Enabled);
			u.Settle();
		}

		[Fact]
		public void SavingALabelAgainReplacesItsEarlierResult()
		{
			using (var u = new TestUnit("Copper", files: new[] { "copper", AutotestTests.GoodCopper }))
			{
				prvAutotest(u);
				u.Click("Save");
				var labels = u.Facade.LabelSettingData.FetchData();
				// The counter is set back to A001 after the first save advanced it, so the failing
				// run overwrites that row and advances to A002 again.
				labels.CurrentLabel = "A001";
				u.Facade.LabelSettingData.PushDataToMemoryAndFile(labels);
				u.Write("copper", AutotestTests.GoodCopper.Replace("next=41.2", "next=30.0"));
				prvAutotest(u);
				u.Click("Save");
				Assert.Equal(new[] { "A001  Copper  Fail" }, u.Facade.Db.GetOverview());
				Assert.Equal("A002", u.Facade.LabelManagerController.GetCurrentTrimmedLabel());
			}
		}

		[Theory]
		[InlineData("Fiber", "MM", "fiber", "length=120\nloss1=1.6\nloss2=1.5", "A001  Fiber  Pass")]
		[InlineData("MPO", "MPO", "mpo", "loss=0.4,0.5,0.4,0.5,0.4,0.5,0.4,0.5,0.4,0.5,0.4,1.8", "A001  MPO  Fail")]
		public void FiberAndMpoResultsAreSavedUnderTheirLabel(string type, string probe, string file, string values, string saved)
		{
			using (var u = new TestUnit(type, probe: probe, files: new[] { file, values }))
			{
				prvAutotest(u);
				u.Click("Save");
				Assert.Equal(new[] { saved }, u.Facade.Db.GetOverview());
			}
		}

		[Fact]
		public void SavingWithFileBasedLabelsRecordsTheStatusAndMovesToTheNextLabel()
		{
			using (var u = new TestUnit("Copper", files: new[] { "copper", AutotestTests.GoodCopper }))
			{
				// Each line is a label, and dashes split it into hierarchy levels. After the save,
				// labels.txt.done begins with label;result;N_A; (19 characters) and the next line
				// becomes current.
				File.WriteAllText(Path.Combine(u.Data, "labels.txt"), "B1-R2-P01\nB1-R2-P02\n");
				var labels = u.Facade.LabelSettingData.FetchData();
				labels.FileBased = true;
				u.Facade.LabelSettingData.PushDataToMemoryAndFile(labels);
				prvAutotest(u);
				Assert.Equal(new[] { "B1", "R2", "P01" }, u.Facade.TestResultsContainer.GetTestResult(Sigma.Model.Data.TestResultContainerOriginE.Local).autotestInfoCommonManaged.cableHierarchy.Levels);
				u.Click("Save");
				Assert.Equal("B1-R2-P01;Pass;N_A;", File.ReadAllText(Path.Combine(u.Data, "labels.txt.done")).Substring(0, 19));
				Assert.Equal("B1-R2-P02", u.Facade.LabelManagerController.GetCurrentTrimmedLabel());
			}
		}

		[Fact]
		public void FailedSaveSaysResultsNotSaved()
		{
			using (var u = new TestUnit("Copper", files: new[] { "copper", AutotestTests.GoodCopper }))
			{
				prvAutotest(u);
				var file = Path.Combine(u.Data, "Databases", "Site1.db");
				using (var c = new SqliteConnection("Data Source=" + file))
				{
					c.Open();
					var refuse = c.CreateCommand();
					// The trigger makes each insert into results fail. The file is then
					// overwritten with plain text and reopened, and the second save fails too.
					refuse.CommandText = "CREATE TRIGGER full BEFORE INSERT ON results BEGIN SELECT RAISE(FAIL, 'disk full'); END";
					refuse.ExecuteNonQuery();
				}
				u.Click("Save");
				u.WaitFor(() => u.Messages.Contains("Results Not Saved!"));
				Assert.False(u.Controller.AutoTestOps.AutoTestOpsStatus.ResultSaved);
				Assert.Equal("A001", u.Facade.LabelManagerController.GetCurrentTrimmedLabel());
				File.WriteAllText(file, "not a database, not a database, not a database, not a database");
				u.Controller.DatabaseControllerOps.CreateOrOpenIfExistDbBasedFromSiteName();
				u.Click("Save");
				u.WaitFor(() => u.Messages.FindAll(m => m == "Results Not Saved!").Count == 2);
			}
		}
	}
}
