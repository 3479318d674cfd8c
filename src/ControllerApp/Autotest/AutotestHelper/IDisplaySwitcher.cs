/*
 * Declares how the displayed test type group is read and switched, and how a boot-up unit type is
 * checked against a test type.
 */
using Sigma.Model.Data;

namespace Sigma.Controller
{
	public interface IDisplaySwitcher
	{
		TestTypeGroup GetCurrentTestTypeGroup();

		void Switch(TestTypeGroup t);

		void Switch(TestTypeGroup t, TestType testType);

		bool CanSwitchBasedFromUnitInfoBootupType(UnitInfoOnBootUp b, TestType currTestType);

		string GetStringBasedFromUnitInfoAndSelectedTestType(UnitInfoOnBootUp b, TestType currTestType);
	}
}
