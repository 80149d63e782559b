/*
 * Serves the order technical-review workflow over HTTP: it warns when drawing numbers differ from
 * the last finished review, streams files from the attachments folder, and creates or resets draft
 * review records. InitVCBOrder is the core. It resolves product data for each order line, from
 * Base_MLFB_MD or from an external lookup via InitMLFBMD. When every product's PG0 is "MVC", it
 * inserts one draft WF_Tech_Review per qualifying line, then calls CalcOrderVCBInfo. ResetVCBOrder
 * and InitOldVCBOrders both feed into InitVCBOrder. The three Get*VCBInfo helpers pick a single
 * review row by key, by highest round or by latest update.
 */
namespace SPR.WebAPI.Controllers
{
    using EMSPR.Common;
    using EMSPR.Model;
    using EMSPR.Model.Enum;
    using Newtonsoft.Json.Linq;
    using SPR.WebAPI.Models;
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Web.Http;
    using Newtonsoft.Json;
    using Spire.Xls;
    using EMSPR.IBLL;

    public partial class OrderVCBController : BaseApiController
    {
        /// <summary>
        /// Only compares drawing numbers when Is_Review is true; otherwise it falls straight
        /// through to REVIEWSUCCESS. Every outcome, including an exception, is sent with success
        /// flag true and status Ok, so callers must tell outcomes apart by the message.
        /// </summary>
        [HttpPost]
        public string Post_UpdateDrawingTip(dynamic obj)
        {
            try
            {
                string ProjectId = obj.Project_Id;
                string OrderNo = obj.Order_No;
                string productid = obj.Product_Id;
                int round = obj.Round;
                bool isSaveBefore = obj.Is_Review;
                //中文图号和英文图号以及版本号可改变，但相互之间对应关系不可改变
                if (isSaveBefore)
                {
                    //检查界面中的中文图号、英文图号与最近一轮评审的中文图号、英文图号的比较
                    List<SqlParameter> orderlist = new List<SqlParameter>();
                    orderlist.Add(new SqlParameter("@Order_NO", OrderNo));
                    orderlist.Add(new SqlParameter("@Round", round));
                    // Indexing [0] throws when no row matches the order number and round; the
                    // catch below turns that into REVIEWFAILED.
                    Proc_Order orderDB = OrderService.FindList("select * from Proc_Order where Order_NO=@Order_NO and Round=@Round", orderlist.ToArray())[0];
                    // The reference review is the highest-round finished review of this order and
                    // product. It falls back to the newest finished review for the same customer
                    // and product.
                    WF_Tech_Review review = GetOrderOlderRoundVCBInfo(ProjectId, OrderNo, productid);
                    if (review == null)
                    {
                        review = GetCustomerVCBInfo(ProjectId, productid, orderDB.Customer_No);
                    }
                    // With no earlier finished review there is nothing to compare against, so the
                    // call succeeds without a warning.
                    if (review == null)
                    {
                        return APIResult.ResponseJson(true, Enum_Message.REVIEWSUCCESS, Enum_HttpStatus.Ok);
                    }
                    string dbdrawingno = review.Diagram_No1_Name;
                    string dbengno = review.Diagram_No2_Name;
                    string formdrawingno = obj.Diagram_No1_Name;
                    string formengno = obj.Diagram_No2_Name;
                    // An empty form value skips its check. The Chinese number is checked first, so
                    // when both numbers differ only the Chinese change is reported; the English
                    // one shows up on the next call.
                    if (!string.IsNullOrEmpty(formdrawingno) && dbdrawingno != formdrawingno)
                    {
                        var datenew = new
                        {
                            DBDrawingNo = dbdrawingno,
                            FormDrawingNo = formdrawingno
                        };
                        var message = Enum_Message.DRAWINGCHINESECHANGE;
                        return APIResult.ResponseJson(true, message, Enum_HttpStatus.Ok, datenew);
                    }
                    if (!string.IsNullOrEmpty(formengno) && dbengno != formengno)
                    {
                        var datenew = new
                        {
                            DBEngNo = dbengno,
                            FormEngNo = formengno,
                        };
                        var message = Enum_Message.DRAWINGENGLISHCHANGE;
                        return APIResult.ResponseJson(true, message, Enum_HttpStatus.Ok, datenew);
                    }
                }

            }
            catch (Exception ex)
            {
                // Logs the failure but still answers through the normal JSON channel, with
                // REVIEWFAILED as the message.
                LogHelper.WriteLog(ex.Message + "\n" + ex.StackTrace + "\n" + ex.ToString());
                var message = Enum_Message.REVIEWFAILED;
                return APIResult.ResponseJson(true, message, Enum_HttpStatus.Ok);
            }
            var message2 = Enum_Message.REVIEWSUCCESS;
            return APIResult.ResponseJson(true, message2, Enum_HttpStatus.Ok);
        }

        [AllowAnonymous]
        [HttpGet]
        public HttpResponseMessage Download(string path)
        {
            // The '/'-separated relative path is rebuilt with the platform separator under
            // attachmentsVCBPath. A rooted segment or ".." can move the result elsewhere, which is
            // what the containment check next decides.
            var _path = Path.Combine(attachmentsVCBPath, Path.Combine(path.Split('/')));
            var result = new HttpResponseMessage(HttpStatusCode.OK);
            if (IsInsideAttachmentsFolder(_path) && File.Exists(_path))
            {
                var stream = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.Read);
                result.Content = new StreamContent(stream);
                // Extension matching is case-sensitive, so "report.PDF" falls through to
                // application/octet-stream.
                if (_path.EndsWith(".pdf"))
                {
                    result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/pdf");
                }
                else if (_path.EndsWith(".zip"))
                {
                    result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/zip-stream");
                }
                else if (_path.EndsWith(".xls"))
                {
                    result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/vnd.ms-excel");
                }
                else if (_path.EndsWith(".xlsx"))
                {
                    result.Content.Headers.ContentType =
                    new MediaTypeHeaderValue("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
                }
                else
                {
                    result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                }
                // Sending the file as an attachment with its own name makes browsers download it
                // rather than display it.
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = Path.GetFileName(_path) };
            }
            else
            {
                result = Request.CreateResponse(HttpStatusCode.NotFound, Enum_Message.FILENOTFOUND);
            }
            return result;
        }

        /// <summary>
        /// Compares fully resolved paths, so ".." segments are collapsed before the prefix test. An
        /// empty base setting means the current directory.
        /// </summary>
        private bool IsInsideAttachmentsFolder(string filePath)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(attachmentsVCBPath) ? "." : attachmentsVCBPath);
            // The trailing separator stops sibling folders from matching. With base "C:\att\", the
            // path "C:\att2\x.pdf" does not start with it, but "C:\att\x.pdf" does.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(filePath);
            // The prefix test ignores case, so "C:\ATT\x.pdf" also counts as inside "C:\att\".
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
        [AllowAnonymous]
        [HttpGet]
        public string InitVCBOrder(string orderFormId)
        {
            // Throws when no order has this FORMID.
            Proc_Order orderInfo = OrderService.FindList("select a.* from Proc_Order a where FORMID=@FORMID", new SqlParameter("@FORMID", orderFormId))[0];
            string ProjectId = orderInfo.Project_Id;
            // Orders without a project use their order number as the project key for review rows.
            if (ProjectId == null)
            {
                ProjectId = orderInfo.Order_NO;
            }
            // This query finds products known in Base_MLFB_MD; the next finds order lines whose
            // Mlfb has no match there.
            List<Base_MLFB_MD> mlfbs = BaseMlfbMdService.FindList("select c.*  from Proc_Order a inner join Proc_Order_DT b on a.FORMID=b.FORMID inner join Base_MLFB_MD c on b.Mlfb=c.Mlfb_Sort_Option where a.Id=@OrderId", new SqlParameter("@OrderId", orderInfo.Id));
            List<Proc_Order_DT> notFoundMltfOrderDT = OrderDtService.FindList("select b.*  from Proc_Order a inner join Proc_Order_DT b on a.FORMID=b.FORMID left join Base_MLFB_MD c on b.Mlfb=c.Mlfb_Sort_Option where a.Id=@OrderId and c.Mlfb_Sort_Option is null", new SqlParameter("@OrderId", orderInfo.Id));
            //对于没有在BASE_MLFB_MD中查询到的Mlft，通过查询加拿大返回的字符串信息，构造Base_MLFB_MD对象
            mlfbs.AddRange(notFoundMltfOrderDT.Select(dt => InitMLFBMD(dt.Mlfb)));
            //移除无效的Base_MLFB_MD对象
            mlfbs = mlfbs.Where(md => md != null).ToList();
            //检查该订单是否全是固件
            bool isFGJ = mlfbs.All(md => string.Equals(md.PG0, "MVC"));
            //若全是固件，则进行技术确认的检查
            if (isFGJ)
            {
                // Re-queries all lines of the order so each line gets its own review; product data
                // is matched by exact, case-sensitive Mlfb.
                OrderDtService.FindList("select b.*  from Proc_Order a inner join Proc_Order_DT b on a.FORMID=b.FORMID where a.Id=@OrderId", new SqlParameter("@OrderId", orderInfo.Id)).ForEach(orderDT =>
                {
                    //通过产品识别码查找对应的产品对象
                    Base_MLFB_MD md = mlfbs.Where(item => item.MLFB_Sort_Option.Equals(orderDT.Mlfb)).FirstOrDefault();
                    //若未找到，则跳过本次循环
                    if (md == null)
                    {
                        return;
                    }
                    //如果需要进行技术确认，则初始化技术确认
                    if (IsNeedVCBReview(md))
                    {
                        // The lookup is keyed by project, order number and line id, so rerunning
                        // initialisation does not create a second review for the same line.
                        WF_Tech_Review review = GetVCBInfo(ProjectId, orderInfo.Order_NO, orderDT.Id.ToString());
                        //技术确认不存在，则新建对象
                        if (review == null)
                        {
                            WFTechReviewService.Insert(new WF_Tech_Review()
                            {
                                Project_Id = ProjectId,
                                Order_NO = orderInfo.Order_NO,
                                Order_DT_Id = orderDT.Id.ToString(),
                                Product_Id = md.MLFB_Sort_Option,
                                Round = orderInfo.Round,
                                Customer_No = orderInfo.Customer_No,
                                //技术确认必须为草稿状态
                                Status = (int)Enum_TechReviewStatus.Draft,
                                //技术确认的创建人和修改人都是订单的创建人
                                Create_By = orderInfo.Created_By,
                                Update_By = orderInfo.Modified_By,
                                //创建和修改时间为现在
                                Create_On = DateTime.Now,
                                Update_On = DateTime.Now
                            });
                        }
                    }
                });
            }
            // Runs whether or not any review was created, so the order's technical status is
            // recalculated every time.
            CalcOrderVCBInfo(orderInfo);
            return "SUCCESS";
        }
        /// <summary>
        /// Returns null when the external lookup gives nothing or lacks PG0; InitVCBOrder drops
        /// such entries.
        /// </summary>
        private Base_MLFB_MD InitMLFBMD(string productId)
        {
            JObject jobj = Get_MLFB_LP_Des_Src(productId);
            if (jobj != null && jobj["PG0"] != null)
            {
                return new Base_MLFB_MD()
                {
                    MLFB_Sort_Option = productId,
                    PG0 = jobj["PG0"].ToString(),
                    PG1 = jobj["PG1"].ToString(),
                    PG2 = jobj["PG2"].ToString(),
                    PG3 = jobj["PG3"].ToString(),
                    PG4 = jobj["PG4"].ToString(),
                    PG5 = jobj["PG5"].ToString(),
                    //目前对于返回的大数据库的产品PG6暂时没有校正
                    PG6 = jobj["PG6"].ToString().Equals("做技术确认") ? "0" : "1",
                    PG7 = jobj["PG7"].ToString()
                };
            }
            return null;
        }

        [HttpGet]
        public string ResetAllVCBOrders(string key)
        {
            // With any other key nothing is changed and "KEY-1-8 WRONG" is returned.
            if (key.Equals("12345678"))
            {
                //将原Order的Status置为null
                this.pc.ExecuteNonQuery("update Proc_Order set Order_Tech_Status = null, Order_Tech_Zip_Location = null where Order_Tech_Status>0;");
                //删除已初始化的技术确认项
                this.pc.ExecuteNonQuery("delete from WF_Tech_Review;");
                //删除技术确认的历史记录
                this.pc.ExecuteNonQuery("delete from WF_Tech_Review_His;");
                return "SUCCESS";
            }
            return "KEY-1-8 WRONG";
        }

        [HttpGet]
        public string ResetVCBOrder(string orderNo)
        {
            SqlParameter[] parameter = {
                new SqlParameter("@Order_NO", orderNo),
            };
            // Only the highest round of the order is reset; earlier rounds keep their state.
            Proc_Order order = OrderService.FindList("select top 1 a.* from Proc_Order a where Order_NO=@Order_NO order by round desc", parameter).FirstOrDefault();
            if (order != null)
            {
                parameter = new SqlParameter[] {
                    new SqlParameter("@Form_ID", order.FORMID),
                };
                //将原Order的Status置为null
                this.pc.ExecuteNonQuery("update [Proc_Order] set Order_Tech_Status = null, Order_Tech_Zip_Location = null where formid like @Form_ID", parameter);
                //删除已初始化的技术确认项
                this.pc.ExecuteNonQuery("delete WF_Tech_Review from WF_Tech_Review inner join proc_order_dt on order_dt_id = proc_order_dt.Id where formid like @Form_ID", parameter);
                // Runs after the deletes, so GetVCBInfo finds no review and fresh drafts are
                // inserted.
                this.InitVCBOrder(order.FORMID.ToString());
                return "SUCCESS";
            }
            else
            {
                return "ERROR";
            }
        }

        [AllowAnonymous]
        [HttpGet]
        public string InitOldVCBOrders()
        {
            // Selects the latest round of each order number that has no tech status yet and whose
            // status is not 4. An exception from one order stops the loop, leaving later orders
            // uninitialised.
            this.OrderService.FindList("select a.* from Proc_Order a inner join (select order_no, MAX(round) round from Proc_Order group by order_no)b on a.order_no=b.order_no and a.Round=b.round and a.Order_Tech_Status is null and a.status<>4").ForEach(o =>
            {
                InitVCBOrder(o.FORMID.ToString());
            });
            return "SUCCESS";
        }

        /// <summary>
        /// Matches on order line id, not product, so two lines with the same product get separate
        /// reviews.
        /// </summary>
        private WF_Tech_Review GetVCBInfo(string projectId, string orderNo, string Order_DT_Id)
        {
            return WFTechReviewService.FindEntity(review => review.Project_Id.Equals(projectId) && review.Order_NO.Equals(orderNo) && review.Order_DT_Id.Equals(Order_DT_Id));
        }

        private WF_Tech_Review GetOrderOlderRoundVCBInfo(string projectId, string orderNo, string productId)
        {
            var list = WFTechReviewService.FindList(review => review.Project_Id.Equals(projectId) && review.Order_NO.Equals(orderNo) && review.Product_Id.Equals(productId) && review.Status.Equals((int)Enum_TechReviewStatus.Finished));
            if (list != null && list.Count > 0)
            {
                // Sorts by descending round. For rounds 1, 3 and 2 the order becomes 3, 2, 1, and
                // round 3 is returned. A review with a null Round makes the sort throw.
                list.Sort(delegate (WF_Tech_Review r1, WF_Tech_Review r2)
                {
                    return r2.Round.Value - r1.Round.Value;
                });
                return list[0];
            }
            return null;
        }

        private WF_Tech_Review GetOrderOlderRoundVCBInfo(string projectId, string orderNo, string productId, int round)
        {
            // Same as the overload above, but only finished rounds strictly below round count. For
            // round 3 with finished rounds 1, 2 and 3, it returns round 2.
            var list = WFTechReviewService.FindList(review => review.Project_Id.Equals(projectId) && review.Order_NO.Equals(orderNo) && review.Product_Id.Equals(productId) && review.Status.Equals((int)Enum_TechReviewStatus.Finished) && review.Round < round);
            if (list != null && list.Count > 0)
            {
                list.Sort(delegate (WF_Tech_Review r1, WF_Tech_Review r2)
                {
                    return r2.Round.Value - r1.Round.Value;
                });
                return list[0];
            }
            return null;
        }

        /// <summary>
        /// Ignores the order number, so finished reviews from any order of this customer and
        /// product qualify.
        /// </summary>
        private WF_Tech_Review GetCustomerVCBInfo(string projectId, string productId, string customerNo)
        {
            var list = WFTechReviewService.FindList(review => review.Project_Id.Equals(projectId) && review.Product_Id.Equals(productId) && review.Customer_No.Equals(customerNo) && review.Status.Equals((int)Enum_TechReviewStatus.Finished));
            if (list != null && list.Count > 0)
            {
                list.Sort(delegate (WF_Tech_Review r1, WF_Tech_Review r2)
                {
                    // Newest Update_On comes first; a null Update_On makes the comparison throw.
                    return r2.Update_On.Value.CompareTo(r1.Update_On.Value);
                });
                return list[0];
            }
            return null;
        }
    }
}
