using Xport.APIs.DatabaseModule;
using Sigma.Model.Interfaces;
using Sigma.Model.Data;
using Sigma.Model.Rules;

namespace Sigma.Controller
{
	public class DatabaseControllerOpsRemote : Sigma.Model.Interfaces.IDatabaseControllerOps
	{
		public ErrorCodeDB PerformDatabaseResultSaving(SigmaTestResult testResult)
		{
			return ErrorCodeDB.OK;
		}

		public ErrorCodeDB InitDbs()
		{
			return ErrorCodeDB.OK;
		}

		public ErrorCodeDB CreateOrOpenIfExistDbBasedFromSiteName()
		{
			return ErrorCodeDB.OK;
		}	
	}
}
