/*
 * Records a nullable date with a nullable integer type and no key property.
 */
using System;

namespace EMSPR.Model
{
    public class Base_Holiday
    {
        public DateTime? Holiday_Date { get; set; }
        public int? Holiday_Type { get; set; }
    }
}
