/*
 * Saves a finished test result to the local database on a pool thread, then updates labeling. The
 * returned code is read after StaticStartJoin returns. Two guards skip a save rather than wait: a
 * static Monitor shared by all instances and a per-instance InterLocker; either one being busy
 * yields NotFound. The ops' ResultSaved flag stops the same result from being written twice, and
 * device receiving is paused during the write.
 */
using System;
using System.Threading;

using Xport.APIs.DatabaseModule;
using Sigma.Model.Utilities;

using Sigma.Model.Data;

namespace Sigma.Controller
{	
	public class DatabaseControllerOpsLocal : Sigma.Model.Interfaces.IDatabaseControllerOps
	{
		/// <summary>
		/// The lock is static, so concurrent saves from any instance exclude each other.
		/// </summary>
		static object mLockDb = new object();

		AbstractGenericActionController mAbstractController;

		InterLocker interlockerDbSaving = new InterLocker();

		public DatabaseControllerOpsLocal (AbstractGenericActionController a)
		{
			mAbstractController = a;
		}

		ErrorCodeDB PerformDatabaseResultSavingThreaded(SigmaTestResult testResult)
		{
			// NotFound is what the caller sees when the lock was busy and the save never ran.
			ErrorCodeDB dberrCode = ErrorCodeDB.NotFound;

			DelegateVoidReturnVoidParam d = new DelegateVoidReturnVoidParam ( () => {
				// TryEnter does not wait: a second concurrent save is dropped instead of blocking.
				if (Monitor.TryEnter(mLockDb)) 
				{
					try 
					{
						dberrCode = locPerformDatabaseResultSaving (testResult);
					} finally {					
						Monitor.Exit (mLockDb);
					}
				}
			});

			ThreadPoolHelper.StaticStartJoin (d);

			return dberrCode;
		}

		ErrorCodeDB locPerformDatabaseResultSaving(SigmaTestResult testResult)
		{						
			ErrorCodeDB dbErrCode = ErrorCodeDB.NotFound;
			// When the result is already saved, nothing is written and NotFound is returned.
			if (! mAbstractController.AutoTestOps.AutoTestOpsStatus.ResultSaved)
			{					
				mAbstractController.ModelMediatorFacade.SigmaComms.SetReceiveStatus (false);						
				
				dbErrCode = saveDatabase (testResult);
				
				mAbstractController.ModelMediatorFacade.SigmaComms.SetReceiveStatus (true);
				if (dbErrCode == ErrorCodeDB.OK)
				{
					// The result is marked saved only on OK, so a failed save can be attempted
					// again.
					mAbstractController.AutoTestOps.SetResultToAlreadySaved ();
				}
			}				

			return dbErrCode;
		}

		public ErrorCodeDB PerformDatabaseResultSaving(SigmaTestResult testResult)
		{
			return PerformDatabaseResultSavingThreaded (testResult);
		}

		private ErrorCodeDB saveDatabase(SigmaTestResult data )
		{
			ErrorCodeDB retCode = ErrorCodeDB.NotFound;

			// If the InterLocker is held, the method returns NotFound without showing any message.
			if (interlockerDbSaving.CheckLockAndSetIfFree ()) {
				try {
					// Returning here still runs the finally block, which releases the InterLocker.
					if (data == null || mAbstractController.ModelMediatorFacade.Db == null) {			
						mAbstractController.ModelMediatorFacade.SigmaMessageBox.ShowMessageBoxOk ("Results Not Saved!");	
						return ErrorCodeDB.NotFound;
					}

					// The test ID is the local time as yyyyMMdd_HHmmss, an underscore, and the
					// GUID's last hyphen group of 12 hex digits.
					var uname = Guid.NewGuid();			
					var uniqueness = "_" + uname.ToString().Split('-')[4];

					var uniqueTestID = System.DateTime.Now.ToString("yyyyMMdd_HHmmss") + uniqueness;
					var label = StringHelper.SafeTrimmer(data.autotestInfoCommonManaged.CableLabel);

					// Existence is checked before the insert. Older results for the label are then
					// removed after a successful insert, with the new test's ID passed along.
					var labelExists = mAbstractController.ModelMediatorFacade.Db.CheckIfLabelIdExist(label);
						
					var resultTypeOverAll = ResultType.Pass;
					var s = mAbstractController.ModelMediatorFacade.TestViewMind.TestType; 

					var copperTest = s == TestType.Copper;
					var fxTest = (s == TestType.fxMultimode || s == TestType.fxSinglemode || s == TestType.fxSinglemodeAPC);

					// Test types not listed here leave retCode at NotFound, which shows the
					// "Results Not Saved!" message.
					switch (s) {
					case TestType.Copper:
						retCode = mAbstractController.ModelMediatorFacade.Db.insertCopperResult (data, uniqueTestID);
						resultTypeOverAll = data.cuTestResultFullManaged.SummaryResults.ResultOverAll;													
						break;

					case TestType.fxMultimode:
					case TestType.fxSinglemode:
					case TestType.fxSinglemodeAPC:
					   	retCode = mAbstractController.ModelMediatorFacade.Db.insertFiberResult (data, uniqueTestID);
						resultTypeOverAll = data.fxTestResultFullManaged.fiber_test_result_summary.overallResult;
						break;

					case TestType.InspectionProbe:
						retCode = mAbstractController.ModelMediatorFacade.Db.insertInspectionProbeResult (data, uniqueTestID);
						resultTypeOverAll = data.ipTestResultFullManaged.overallResult;
						break;

					case TestType.MPO:
						retCode = mAbstractController.ModelMediatorFacade.Db.insertMPOResult (data, uniqueTestID);
						resultTypeOverAll = data.mpoTestResultFullManaged.overallResult;
						break;
					}

					if (retCode == ErrorCodeDB.OK && labelExists)
					{
						mAbstractController.ModelMediatorFacade.Db.removeTestResultsBasedFromLabel(label, uniqueTestID);
					}

					var labelData = mAbstractController.ModelMediatorFacade.LabelSettingData.FetchData ();

					if (retCode != ErrorCodeDB.OK) 
					{
						mAbstractController.ModelMediatorFacade.SigmaMessageBox.ShowMessageBoxOk("Results Not Saved!");					
					} else if (labelData.IsFileBasedLabeling()) {
						var perfGrade = TestLimitGrade.N_A;

						if (copperTest) {
							perfGrade = data.cuTestResultFullManaged.UpdatedLimits.LimitGrade; 
						} else if (fxTest) {
							perfGrade = data.autotestInfoCommonManaged.cableDbData.PerformanceGrade;
						}

						mAbstractController.ModelMediatorFacade.LabelManagerController.FileBasedLabelList.UpdateStatus (mAbstractController.ModelMediatorFacade.LabelManagerController.GetCurrentTrimmedLabel (), mAbstractController.ModelMediatorFacade.LabelManagerController.FileBasedLabelList.IsPassed (resultTypeOverAll), perfGrade, s);
					} else if (labelData.IsMemoryBasedLabeling()) {
						var currLabel = mAbstractController.ModelMediatorFacade.LabelManagerController.GetCurrentTrimmedLabel();
							
						// The label advances only when the saved result's raw label equals the
						// current trimmed label.
						if (data.autotestInfoCommonManaged.CableLabel == currLabel) {
							mAbstractController.ModelMediatorFacade.LabelManagerController.IncrementLabel ();
						}
					}
				} finally {
					interlockerDbSaving.ReleaseLock ();				
					GCHelper.GCCollect ();
				}
			}

			return retCode;			
		}

		/// <summary>
		/// Reports OK whatever InitDbs on the facade does.
		/// </summary>
		public ErrorCodeDB InitDbs()
		{		
			mAbstractController.ModelMediatorFacade.DbFacadeOps.InitDbs ();
			return ErrorCodeDB.OK;
		}

		public ErrorCodeDB CreateOrOpenIfExistDbBasedFromSiteName()
		{
			return mAbstractController.ModelMediatorFacade.DbFacadeOps.CreateOrOpenIfExistDbBasedFromSiteName();
		}	
	}
}
