/*
 * Declares an OleDb-backed contract exposing a settable Connection and FileName, raw SQL queries
 * returning a DataSet, and methods returning typed TestResultMdb and VuserMdb lists.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using Backend.Helpers;
using Backend.Models.LoadRunnerDTO;

namespace Backend.Helpers
{
    public interface IMdbdbConnect
    {
		OleDbConnection Connection { get; set; }
		string FileName { get; set; }

		void CloseConnection();
        List<TestResultMdb> ExportMDB(string startTime, string endTime);
        DataSet GetDataset(string sql);
        void Initialize();
        void OpenConnection();
        List<VuserMdb> ShowVuser();
    }
}
