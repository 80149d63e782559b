/*
 * Reads INITIATEID for a process name from INITIATE over the 'UltDB' connection, doubling single
 * quotes in the literal; null becomes empty.
 */
using EMSPR.Common;
using EMSPR.Model;
using Newtonsoft.Json;
using System.Linq;

namespace SPR.WebAPI.Logic
{
    public class UltimusClass
    {
        private PublicClass pc = new PublicClass();

        public string GetStartTaskID(string processName)
        {
            return pc.ExecuteScalar(string.Format("select INITIATEID from INITIATE  where PROCESSNAME=N'{0}' ", (processName ?? "").Replace("'", "''")), "UltDB");
        }
    }
}
