/*
 * Each status member sets its number explicitly, so stored values keep their meaning if members
 * are reordered.
 */
namespace SPR.WebAPI.Models
{
    /// <summary>
    /// Proc_Pre_Order.Status.
    /// </summary>
    public enum EnumPOStatus
    {
        Draft = 1,
        InProcess = 2,
        Approved = 3,
        Rejected = 4
    }
}
