/*
 * Same shape as V_Proc_Forecast_Qty but with decimal values, plus fifteen QtyP1 to QtyP15 figures
 * beside P1 to P15. A P field and its QtyP field share only the number in their names, and nothing
 * here multiplies or checks them. Qty and OrderQtyBy are decimal? here but int? in the Qty class,
 * so copying into that class needs an explicit cast that truncates: 12.7 becomes 12.
 */
using System;

namespace EMSPR.Model
{
    public class V_Proc_Forecast_Vol
    {
        public Guid FORMID { get; set; }
        public string MLFB { get; set; }
        public string Offer_NO { get; set; }
        public decimal? OrderQtyBy { get; set; }
        public decimal? P1 { get; set; }
        public decimal? P10 { get; set; }
        public decimal? P11 { get; set; }
        public decimal? P12 { get; set; }
        public decimal? P13 { get; set; }
        public decimal? P14 { get; set; }
        public decimal? P15 { get; set; }
        public decimal? P2 { get; set; }
        public decimal? P3 { get; set; }
        public decimal? P4 { get; set; }
        public decimal? P5 { get; set; }
        public decimal? P6 { get; set; }
        public decimal? P7 { get; set; }
        public decimal? P8 { get; set; }
        public decimal? P9 { get; set; }
        public decimal? Qty { get; set; }
        /// <summary>
        /// An int? from the Qty class converts into these decimal? fields implicitly and without
        /// loss, so copying in that direction needs no cast.
        /// </summary>
        public decimal? QtyP1 { get; set; }
        public decimal? QtyP10 { get; set; }
        public decimal? QtyP11 { get; set; }
        public decimal? QtyP12 { get; set; }
        public decimal? QtyP13 { get; set; }
        public decimal? QtyP14 { get; set; }
        public decimal? QtyP15 { get; set; }
        public decimal? QtyP2 { get; set; }
        public decimal? QtyP3 { get; set; }
        public decimal? QtyP4 { get; set; }
        public decimal? QtyP5 { get; set; }
        public decimal? QtyP6 { get; set; }
        public decimal? QtyP7 { get; set; }
        public decimal? QtyP8 { get; set; }
        public decimal? QtyP9 { get; set; }
    }
}
