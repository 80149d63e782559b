using System.Data.SqlClient;

namespace EMSPR.Common
{
    public class SPRClass
    {
        /// <summary>
        /// The value of the system parameter (Base_Sys_Parameter), "" when it is not set.
        /// </summary>
        public string GetSysParameterValue(string name)
        {
            return new PublicClass().ExecuteScalar("select Para_Value from Base_Sys_Parameter where Para_Name=@Para_Name",
                new SqlParameter("@Para_Name", name)) ?? "";
        }
    }
}
