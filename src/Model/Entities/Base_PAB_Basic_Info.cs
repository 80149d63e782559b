/*
 * Holds a PAB number with its CN and EN names, without any key property.
 */
using System;

namespace EMSPR.Model
{
    public class Base_PAB_Basic_Info
    {
        public string PAB_NO { get; set; }
        public string PAB_Name_CN { get; set; }
        public string PAB_Name_EN { get; set; }
    }
}
