/*
 * Holds a city name and code together with its province code.
 */
using System;

namespace EMSPR.Model
{
    public class Base_City
    {
        public string City_Code { get; set; }
        public string Province_Code { get; set; }
        public string City_Name { get; set; }
    }
}
