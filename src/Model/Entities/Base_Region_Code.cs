/*
 * Pairs a customer number with a license number under an integer ID.
 */
using System;

namespace EMSPR.Model
{
    public class Base_Region_Code
    {
        public string Customer_NO { get; set; }
        public int ID { get; set; }
        public string License_NO { get; set; }
    }
}
