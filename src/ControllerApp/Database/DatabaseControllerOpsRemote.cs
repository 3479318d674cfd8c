/*
 * Remote-unit database operations, where every method does nothing and reports OK, so callers
 * proceed as if saving succeeded.
 */
using Xport.APIs.DatabaseModule;
using Sigma.Model.Data;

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
