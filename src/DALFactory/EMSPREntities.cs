/*
 * Runs the Sync_Base_Data stored procedure through PublicClass and hands its two int output values
 * back through the ObjectParameter arguments the caller supplies. Dispose has nothing to release.
 */
using System;
using System.Data;
using System.Data.Objects;
using System.Data.SqlClient;
using EMSPR.Common;

namespace EMSPR.DALFactory
{
    /// <summary>
    /// The database's procedures that are called as methods.
    /// </summary>
    public class EMSPREntities : IDisposable
    {
        public int Sync_Base_Data(string proc, string userId, string syncType, int syncState, string org1, string org2, ObjectParameter syncStatus, ObjectParameter syncFinishedCount)
        {
            SqlParameter status = new SqlParameter("@syncStatus", SqlDbType.Int) { Direction = ParameterDirection.Output };
            SqlParameter count = new SqlParameter("@syncFinishedCount", SqlDbType.Int) { Direction = ParameterDirection.Output };
            // A null org1 or org2 is sent as an empty string; proc is passed as data to the
            // procedure's @proc, not used as a procedure name.
            int rows = new PublicClass().ExecuteNonQuery(
                "exec Sync_Base_Data @proc=@proc, @userId=@userId, @syncType=@syncType, @syncState=@syncState, @org1=@org1, @org2=@org2, @syncStatus=@syncStatus output, @syncFinishedCount=@syncFinishedCount output",
                new SqlParameter("@proc", proc), new SqlParameter("@userId", userId), new SqlParameter("@syncType", syncType),
                new SqlParameter("@syncState", syncState), new SqlParameter("@org1", org1 ?? ""), new SqlParameter("@org2", org2 ?? ""), status, count);
            // The outputs are read only after the command has run; callers get them from
            // syncStatus and syncFinishedCount, while the return value is ExecuteNonQuery's row
            // count.
            syncStatus.Value = status.Value;
            syncFinishedCount.Value = count.Value;
            return rows;
        }

        public void Dispose()
        {
        }
    }
}
