using System.Linq;
using Sigma.Model.Data;
using Sigma.Model.ViewMind;
using Xunit;

namespace Sigma.Tests
{
	public class AutotestTests
	{
		const string GoodCopper = "farpins=1,2,3,4,5,6,7,8\nlength=42.5\ninsertion_loss=12.4\nnext=41.2\nreturn_loss=16.8";

		[Fact]
		public void CopperAutotestReachesSummaryAndAutosaves()
		{
			using (var u = new TestUnit("Copper", files: new[] { "copper", GoodCopper }))
			{
				var labels = u.Facade.LabelSettingData.FetchData();
				labels.AutoSave = true;
				u.Facade.LabelSettingData.PushDataToMemoryAndFile(labels);
				u.Click("Autotest");
				u.WaitFor(() => u.State == UIStates.TouchLens_Summary);
				Assert.Equal(new[] { "A001  Copper  Pass" }, u.Facade.Db.GetOverview());
				Assert.Equal("A002", u.Facade.LabelManagerController.GetCurrentTrimmedLabel());
				Assert.Contains("Summary: PASS", u.Text("Title"));
			}
		}
	}
}
