/*
 * Stores serialized test results in a per-site SQLite file and opens that file on demand.
 * ResultsDatabase creates the results table when constructed, writes rows through one
 * parameterised command helper, and reads them back as text rows for an overview. DbFacadeOps owns
 * the Databases folder, which InitDbs creates; the open itself does not create it. It replaces the
 * facade's Db with a database named after the site, closing any previous one first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mono.Data.Sqlite;
using Sigma.Model.Data;
using Sigma.Model.Mediator;
using Sigma.Model.Utilities;

namespace Xport.APIs.DatabaseModule
{
	/// <summary>
	/// Returned by the insert and open calls; callers compare against OK.
	/// </summary>
	public enum ErrorCodeDB { OK, NotFound, InsertFailed, OpenFailed }

	public class ResultsDatabase
	{
		/// <summary>
		/// Opened in the constructor and held until closeAndDisposeDbConnection; every command is
		/// created from it.
		/// </summary>
		private SqliteConnection mConnection;

		public ResultsDatabase(string file)
		{
			mConnection = new SqliteConnection("Data Source=" + file);
			mConnection.Open();
			try
			{
				// test_id is the primary key, so inserting a second row with the same id fails and
				// prvInsert reports InsertFailed.
				prvCommand("CREATE TABLE IF NOT EXISTS results (label TEXT, test_id TEXT PRIMARY KEY, test_type TEXT, overall TEXT, result BLOB)").ExecuteNonQuery();
			}
			catch (Exception)
			{
				// The connection is disposed before rethrowing, so a failed construction leaves no
				// open handle; DbFacadeOps turns the exception into OpenFailed.
				mConnection.Dispose();
				throw;
			}
		}

		private SqliteCommand prvCommand(string sql, params object[] args)
		{
			var c = mConnection.CreateCommand();
			c.CommandText = sql;
			for (int i = 0; i < args.Length; i++)
			{
				c.Parameters.AddWithValue("@p" + i, args[i]);
			}
			return c;
		}

		public bool CheckIfLabelIdExist(string label)
		{
			// SQLite returns COUNT(*) as a 64-bit value, which is converted before the comparison.
			// Matching is exact against the stored label.
			return Convert.ToInt32(prvCommand("SELECT COUNT(*) FROM results WHERE label = @p0", label).ExecuteScalar()) > 0;
		}

		public void removeTestResultsBasedFromLabel(string label, string keptTestId)
		{
			// Removes every row of the label except keptTestId. For example, ids 1, 2 and 3 with
			// kept id 3 leave only row 3; a kept id that matches none of the rows removes them
			// all.
			prvCommand("DELETE FROM results WHERE label = @p0 AND test_id <> @p1", label, keptTestId).ExecuteNonQuery();
		}

		/// <summary>
		/// Column order follows the CREATE TABLE statement. The overall verdict is stored as its
		/// enum name and the whole result as a serialized blob. Any exception inside the try, such
		/// as a duplicate id, becomes InsertFailed.
		/// </summary>
		private ErrorCodeDB prvInsert(SigmaTestResult r, string uniqueTestId, string testType, ResultType overall)
		{
			try
			{
				prvCommand("INSERT INTO results VALUES (@p0, @p1, @p2, @p3, @p4)", StringHelper.SafeTrimmer(r.autotestInfoCommonManaged.CableLabel),
					uniqueTestId, testType, overall.ToString(), MemoryStreamHelper.GetArrayByteFromObject(r)).ExecuteNonQuery();
				return ErrorCodeDB.OK;
			}
			catch (Exception)
			{
				return ErrorCodeDB.InsertFailed;
			}
		}

		/// <summary>
		/// The typed inserts read the verdict from their own sub-result before prvInsert's try, so
		/// that sub-result must be set or the call throws here.
		/// </summary>
		public ErrorCodeDB insertCopperResult(SigmaTestResult r, string uniqueTestId)
		{
			return prvInsert(r, uniqueTestId, "Copper", r.cuTestResultFullManaged.SummaryResults.ResultOverAll);
		}

		public ErrorCodeDB insertFiberResult(SigmaTestResult r, string uniqueTestId)
		{
			return prvInsert(r, uniqueTestId, "Fiber", r.fxTestResultFullManaged.fiber_test_result_summary.overallResult);
		}

		public ErrorCodeDB insertInspectionProbeResult(SigmaTestResult r, string uniqueTestId)
		{
			return prvInsert(r, uniqueTestId, "InspectionProbe", r.ipTestResultFullManaged.overallResult);
		}

		public ErrorCodeDB insertMPOResult(SigmaTestResult r, string uniqueTestId)
		{
			return prvInsert(r, uniqueTestId, "MPO", r.mpoTestResultFullManaged.overallResult);
		}

		/// <summary>
		/// Produces one string per row with fields separated by two spaces. Rows are ordered by
		/// test_id as text, so "10" sorts before "9".
		/// </summary>
		public string[] GetOverview()
		{
			var rows = new List<string>();
			using (var reader = prvCommand("SELECT label, test_type, overall FROM results ORDER BY test_id").ExecuteReader())
			{
				while (reader.Read())
				{
					rows.Add(reader.GetString(0) + "  " + reader.GetString(1) + "  " + reader.GetString(2));
				}
			}
			return rows.ToArray();
		}

		public void closeAndDisposeDbConnection()
		{
			mConnection.Close();
			mConnection.Dispose();
		}
	}

	public class DbFacadeOps
	{
		private SigmaModelMediatorFacade mFacade;
		private string mFolder;

		public DbFacadeOps(SigmaModelMediatorFacade f, string folder)
		{
			mFacade = f;
			mFolder = Path.Combine(folder, "Databases");
		}

		public void InitDbs()
		{
			Directory.CreateDirectory(mFolder);
		}

		/// <summary>
		/// Example: site "North" opens Databases/North.db. The old database is closed before the
		/// new one is tried, so a failed open leaves Db null rather than still pointing at the
		/// previous site.
		/// </summary>
		public ErrorCodeDB CreateOrOpenIfExistDbBasedFromSiteName()
		{
			var site = StringHelper.SafeTrimmer(mFacade.ProjectSettings.FetchData().SiteData);
			if (mFacade.Db != null)
			{
				mFacade.Db.closeAndDisposeDbConnection();
			}
			try
			{
				mFacade.Db = new ResultsDatabase(Path.Combine(mFolder, site + ".db"));
				return ErrorCodeDB.OK;
			}
			catch (Exception)
			{
				mFacade.Db = null;
				return ErrorCodeDB.OpenFailed;
			}
		}
	}
}
