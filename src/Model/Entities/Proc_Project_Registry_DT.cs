/*
 * Pairs a form Guid with a nullable creation timestamp and nothing else.
 */
using System;

namespace EMSPR.Model
{
    public class Proc_Project_Registry_DT
    {
        public DateTime? Created_Date { get; set; }
        public Guid FORMID { get; set; }
    }
}
