using System;
using System.Data.SqlClient;
using System.Transactions;
using EMSPR.Common;

namespace SPR.WebAPI.Logic
{
    /// <summary>
    /// Hands out document numbers: prefix + part + date + a running number of the given length,
    /// counted per type and head in Base_Serial_No. A date of "年月日" means today as yyyyMMdd.
    /// </summary>
    public class SerialNoLogic
    {
        public string Getnumcode(string type, string prefix, string part, string date, int length)
        {
            string head = prefix + part + (date == "年月日" ? DateTime.Now.ToString("yyyyMMdd") : date);
            PublicClass pc = new PublicClass();
            int next;
            using (TransactionScope scope = new TransactionScope())
            {
                string current = pc.ExecuteScalar("select Serial_No from Base_Serial_No where Type=@Type and Head=@Head",
                    new SqlParameter("@Type", type), new SqlParameter("@Head", head));
                next = current == null ? 1 : int.Parse(current) + 1;
                pc.ExecuteNonQuery(current == null
                    ? "insert into Base_Serial_No (Type, Head, Serial_No) values (@Type, @Head, @No)"
                    : "update Base_Serial_No set Serial_No=@No where Type=@Type and Head=@Head",
                    new SqlParameter("@Type", type), new SqlParameter("@Head", head), new SqlParameter("@No", next));
                scope.Complete();
            }
            return head + next.ToString().PadLeft(length, '0');
        }
    }
}
