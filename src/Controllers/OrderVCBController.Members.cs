using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using EMSPR.Common;
using EMSPR.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SPR.WebAPI.Controllers
{
    public partial class OrderVCBController
    {
        /// <summary>
        /// The template of the customer's version of a product's VCB report; vcbProcessTemplateName
        /// is that of the CoC's version.
        /// </summary>
        public string vcbCustomerTemplateName = ConfigurationManager.AppSettings["VCBCustomerTemplateName"];

        /// <summary>
        /// The latest round of the order.
        /// </summary>
        private Proc_Order GetOrder(string orderNo)
        {
            return OrderService.FindList("select top 1 a.* from Proc_Order a where Order_NO=@Order_NO order by round desc",
                new SqlParameter("@Order_NO", orderNo)).FirstOrDefault();
        }

        /// <summary>
        /// Order_Tech_Status from the order's reviews: 0 none is needed, 4 one was rejected
        /// (status 0), 3 all are finished, 1 none has started, 2 otherwise.
        /// </summary>
        private static int TechStatus(List<WF_Tech_Review> reviews)
        {
            if (reviews.Count == 0) return 0;
            if (reviews.Any(r => r.Status == 0)) return 4;
            if (reviews.All(r => r.Status == (int)EMSPR.Model.Enum.Enum_TechReviewStatus.Finished)) return 3;
            return reviews.All(r => r.Status == (int)EMSPR.Model.Enum.Enum_TechReviewStatus.Draft) ? 1 : 2;
        }

        private List<WF_Tech_Review> GetReviewsByOrder(Proc_Order order)
        {
            return GetReviewsByOrder(order.Project_Id ?? order.Order_NO, order.Id);
        }

        /// <summary>
        /// Sets the order's Order_Tech_Status from its reviews.
        /// </summary>
        private void UpdateProcOrderTechStatus(Proc_Order order)
        {
            pc.ExecuteNonQuery("update Proc_Order set Order_Tech_Status=@Status where Id=@Id",
                new SqlParameter("@Status", TechStatus(GetReviewsByOrder(order))), new SqlParameter("@Id", order.Id));
        }

        /// <summary>
        /// Sets the order's VCB state from its reviews: Order_Tech_Status, how many wait for the
        /// CoC (status 2) and for the customer (1 and 3), and, once all are finished, the order's
        /// zips of the products' reports (Order_Tech_Zip_Location).
        /// </summary>
        private void CalcOrderVCBInfo(Proc_Order order)
        {
            List<WF_Tech_Review> reviews = GetReviewsByOrder(order);
            int techStatus = TechStatus(reviews);
            pc.ExecuteNonQuery("update Proc_Order set Order_Tech_Status=@Status, COC_Action_Status=@CoC, Customer_Action_Status=@Customer, Order_Tech_Zip_Location=@Zip where Id=@Id",
                new SqlParameter("@Status", techStatus),
                new SqlParameter("@CoC", reviews.Count(r => r.Status == 2)),
                new SqlParameter("@Customer", reviews.Count(r => r.Status == 1 || r.Status == 3)),
                new SqlParameter("@Zip", techStatus == 3 ? (object)GenerateOrderVCBZips(order, reviews) : DBNull.Value),
                new SqlParameter("@Id", order.Id));
        }

        /// <summary>
        /// Makes the product's VCB report in {AttachmentsVCBPath}/{project}/{order}/{detail}_{product}:
        /// the CoC's ({product}_CoC.xlsx/.pdf/.zip) and the customer's ({product}.xlsx/.pdf/.zip),
        /// the templates filled with the product's tech data and review. Returns the location that
        /// the callers complete with "_CoC.zip" or ".zip".
        /// </summary>
        private string GenerateVCBPDF(string projectId, string orderNo, string productId, string orderDtId)
        {
            Proc_Order order = GetOrder(orderNo);
            string folder = orderDtId + "_" + productId;
            string parentPath = Path.Combine(attachmentsVCBPath, projectId, orderNo, folder);
            Directory.CreateDirectory(parentPath);
            JObject techData = Get_MVCB_Tech_Data_Src(productId);
            generateExcelForProductByNPOI(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, vcbProcessTemplateName), techData, parentPath, productId);
            generatePdfForOrderByNPOI(parentPath, order, productId, orderDtId);
            generateExcelForProductCustomerByNPOI(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, vcbCustomerTemplateName), techData, parentPath, productId);
            generatePdfForOrderCustomerByNPOI(parentPath, order, productId, orderDtId);
            return string.Format("/{0}/{1}/{2}/{3}", projectId, orderNo, folder, productId);
        }

        /// <summary>
        /// Queues the mail about a review step to those who act next: the CoC (LPCOCLogin) when
        /// the review waits for it, the order's applicant when it waits for the customer, both
        /// when it is finished or rejected.
        /// </summary>
        private void EmailNotice(Proc_Order order, WF_Tech_Review review, int decision)
        {
            string[] steps = { "客户已提交资料", "工厂CoC已上传设计图", "客户已确认设计图", "客户已拒绝", "工厂CoC已拒绝资料", "客户已拒绝设计图", "标准件技术确认完成" };
            string step = decision < steps.Length ? steps[decision] : "";
            string to = review.Status == 2 ? LPCOCLogin : review.Status == 1 || review.Status == 3 ? order.Applicant : LPCOCLogin + "," + order.Applicant;
            string subject = string.Format("VCB技术确认 Order {0} / {1}: {2}", order.Order_NO, review.Product_Id, step);
            string body = string.Format("您好<br/>Order {0} 的产品 {1} (交货清单 {2}) 技术确认: {3}。<br/>{4}",
                order.Order_NO, review.Product_Id, review.Order_DT_Id, step, review.Comment);
            emailTemplate.EmailNoticeTable("OrderVCB", "0", "WF_Tech_Review", to, order.FORMID.ToString(), step, subject, body);
        }

        /// <summary>
        /// Puts the drawing at path (a URL, or a file under AttachmentsVCBPath) into parentPath as
        /// fileName; returns fileName, or null when there is none.
        /// </summary>
        private string DownloadDiagramFromSPR(string fileName, string parentPath, string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string target = Path.Combine(parentPath, fileName);
            try
            {
                if (path.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                    using (WebClient client = new WebClient()) client.DownloadFile(path, target);
                else
                    File.Copy(Path.Combine(attachmentsVCBPath, Path.Combine(path.Split('/'))), target, true);
                return fileName;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("DownloadDiagramFromSPR " + path + ": " + ex);
                return null;
            }
        }

        /// <summary>
        /// The product's technical data ({"Main_Tech": {...}}) from the product tech-data service
        /// (appSetting MVCBTechDataUrl); null when it gives none.
        /// </summary>
        private JObject Get_MVCB_Tech_Data_Src(string productId)
        {
            string answer = PostJson(ConfigurationManager.AppSettings["MVCBTechDataUrl"], JsonConvert.SerializeObject(new { OrderNumber = productId }));
            JToken data = string.IsNullOrWhiteSpace(answer) ? null : JToken.Parse(answer);
            return data is JArray list ? list.First as JObject : data as JObject;
        }

        /// <summary>
        /// The product's description and product groups (PG0..PG7) from the list-price service.
        /// </summary>
        private JObject Get_MLFB_LP_Des_Src(string productId)
        {
            return new PabOrderController().Get_MLFB_LP_Des_Src(productId);
        }
    }
}
