/*
 * Staging row keyed by the text Project_Source_Number, so each source number appears at most once,
 * with a status and email string.
 */
using System;

namespace EMSPR.Model
{
    public class Proc_Project_Registry_Temp
    {
        [System.ComponentModel.DataAnnotations.Key]
        public string Project_Source_Number { get; set; }
        public string Project_Status { get; set; }
        public string Tip_Sales_Email { get; set; }
    }
}
