using System.Web;

/// <summary>
/// 通用订单DT表
/// </summary>
public class PabOrderDtInfo
{
    /// <summary>
    /// Amounts, quantities and dates are held as text, so no numeric or date format is enforced
    /// here.
    /// </summary>
    public int Id { get; set; }
    /// <summary>
    /// 型号
    /// </summary>
    public string Mlfb { get; set; }

    /// <summary>
    /// 电商折扣系数
    /// </summary>
    public string Pre_Discount_Off { get; set; }

    /// <summary>
    /// 总额
    /// </summary>
    public string Total_Net_Price { get; set; }
    /// <summary>
    /// 序号
    /// </summary>
    public int Sort_No { get; set; }
    /// <summary>
    /// 出货单
    /// </summary>
    public string SprOrders { get; set; }
    /// <summary>
    /// 订单号
    /// </summary>
    public string SprSoNos { get; set; }
    /// <summary>
    /// 出货数
    /// </summary>
    public string ShipQty { get; set; }

    /// <summary>
    /// 订单号
    /// </summary>
    public string TrackNos { get; set; }

    /// <summary>
    /// 出货日期
    /// </summary>
    public string Ship_Date { get; set; }

    public string Discount_Coefficient {get;set; }
}
