namespace SPR.WebAPI.Models
{
    /// <summary>
    /// The request to the list-price service for a product (MLFB).
    /// </summary>
    public class LPMlfb
    {
        public LPMlfb(string userName, string orderNumber, string appKey)
        {
            UserName = userName;
            OrderNumber = orderNumber;
            AppKey = appKey;
        }

        public string UserName { get; set; }
        public string OrderNumber { get; set; }
        public string AppKey { get; set; }
    }
}
