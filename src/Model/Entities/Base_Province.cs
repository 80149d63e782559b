/*
 * Holds a province code and its name, without any key property.
 */
using System;

namespace EMSPR.Model
{
    public class Base_Province
    {
        public string Province_Code { get; set; }
        public string Province_Name { get; set; }
    }
}
