/*
 * Carries one name string, Di_Name_Cn, and declares no ID or key property.
 */
using System;

namespace EMSPR.Model
{
    public class Base_DI_Basic_Info
    {
        public string Di_Name_Cn { get; set; }
    }
}
