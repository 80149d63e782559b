/*
 * Holds one queued task-send row with lowercase names: process, step, incident, form and document
 * references, comments, a status and a retrytimes counter. formid is a string here, not a Guid
 * like the FORMID keys elsewhere, so matching it to those needs a conversion or string comparison.
 */
using System;

namespace EMSPR.Model
{
    public class TASKSEND_TEMP
    {
        public string actiontype { get; set; }
        public string applicant { get; set; }
        public string applicantaccout { get; set; }
        public string comments { get; set; }
        public string documentno { get; set; }
        public string formid { get; set; }
        public int id { get; set; }
        public int? incident { get; set; }
        public string processname { get; set; }
        public int? retrytimes { get; set; }
        public int? status { get; set; }
        public string stepname { get; set; }
        public string summary { get; set; }
        public string tablename { get; set; }
        public string taskid { get; set; }
        public string type { get; set; }
        public string varstr { get; set; }
    }
}
