/*
 * Holds a single country name, cy_name, and nothing else.
 */
using System;

namespace EMSPR.Model
{
    public class dic_country
    {
        public string cy_name { get; set; }
    }
}
