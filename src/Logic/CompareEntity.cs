/*
 * GetChangeLogs builds and returns a new, empty change-log list on every call.
 */
using EMSPR.Model;
using System.Collections.Generic;

namespace SPR.WebAPI.Logic
{
    public class CompareEntity
    {
        public List<Proc_Project_Change_Log> GetChangeLogs()
        {
            return new List<Proc_Project_Change_Log>();
        }
    }
}
