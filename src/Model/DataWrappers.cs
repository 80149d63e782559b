/*
 * Immutable generic holders: each constructor stores its arguments in get-only properties, mostly
 * named data and page. Many classes share one shape and differ only in name, so picking one over
 * another changes nothing but the type a caller sees. DataSetJson and NewDataObj exist with both
 * one and two type parameters, and C# tells them apart by that count.
 */
namespace EMSPR.Model
{
    // The payloads that actions put into ResultData.data ("datenew"): a value, or rows with their
    // page (PageInfo, totalnum set).

    public class h<TData, TPage> { public h(TData data, TPage page) { this.data = data; this.page = page; } public TData data { get; } public TPage page { get; } }
    public class PageModel<TData, TPage> { public PageModel(TData data, TPage page) { this.data = data; this.page = page; } public TData data { get; } public TPage page { get; } }
    public class PageInfoResult<TData, TPage> { public PageInfoResult(TData data, TPage page) { this.data = data; this.page = page; } public TData data { get; } public TPage page { get; } }
    public class NewDataObj<TData, TPage> { public NewDataObj(TData data, TPage page) { this.data = data; this.page = page; } public TData data { get; } public TPage page { get; } }
    public class DataSetJson<TData, TPage> { public DataSetJson(TData data, TPage page) { this.data = data; this.page = page; } public TData data { get; } public TPage page { get; } }
    /// <summary>
    /// Adds a third value, sum, beside the rows and their page; any type fits there, such as a
    /// SumTotals.
    /// </summary>
    public class SearchResult<TData, TPage, TSum> { public SearchResult(TData data, TPage page, TSum sum) { this.data = data; this.page = page; this.sum = sum; } public TData data { get; } public TPage page { get; } public TSum sum { get; } }

    /// <summary>The project list's totals: net price, and the approved, won and ordered amounts.</summary>
    public class SumTotals<T1, T2, T3, T4>
    {
        /// <summary>
        /// Each total has its own type parameter, so a decimal and an int can sit side by side
        /// without conversion.
        /// </summary>
        public SumTotals(T1 sum, T2 sum_proapp, T3 sum_prowin, T4 sum_proapp_order) { this.sum = sum; this.sum_proapp = sum_proapp; this.sum_prowin = sum_prowin; this.sum_proapp_order = sum_proapp_order; }
        public T1 sum { get; }
        public T2 sum_proapp { get; }
        public T3 sum_prowin { get; }
        public T4 sum_proapp_order { get; }
    }

    /// <summary>A name in Chinese and in English.</summary>
    public class DataObj<TCN, TEN> { public DataObj(TCN name_CN, TEN name_EN) { this.name_CN = name_CN; this.name_EN = name_EN; } public TCN name_CN { get; } public TEN name_EN { get; } }

    /// <summary>
    /// Holds a single value in data; each class from jsonData down to NewDataObj below has exactly
    /// this shape.
    /// </summary>
    public class j<T> { public j(T data) { this.data = data; } public T data { get; } }
    public class jsonData<T> { public jsonData(T data) { this.data = data; } public T data { get; } }
    public class BaseDataNew<T> { public BaseDataNew(T data) { this.data = data; } public T data { get; } }
    /// <summary>
    /// A different type from the two-parameter DataSetJson above, separated only by its number of
    /// type parameters.
    /// </summary>
    public class DataSetJson<T> { public DataSetJson(T data) { this.data = data; } public T data { get; } }
    public class ValueJson<T> { public ValueJson(T data) { this.data = data; } public T data { get; } }
    public class Result<T> { public Result(T data) { this.data = data; } public T data { get; } }
    public class NoDataResult<T> { public NoDataResult(T data) { this.data = data; } public T data { get; } }
    public class ModelMsg<T> { public ModelMsg(T data) { this.data = data; } public T data { get; } }
    public class DATANew<T> { public DATANew(T data) { this.data = data; } public T data { get; } }
    public class DATAInfo<T> { public DATAInfo(T data) { this.data = data; } public T data { get; } }
    public class ModelObj<T> { public ModelObj(T data) { this.data = data; } public T data { get; } }
    public class BaseResponse<T> { public BaseResponse(T data) { this.data = data; } public T data { get; } }
    public class ValObj<T> { public ValObj(T data) { this.data = data; } public T data { get; } }
    public class ReturnResult<T> { public ReturnResult(T data) { this.data = data; } public T data { get; } }
    public class NewDataObj<T> { public NewDataObj(T data) { this.data = data; } public T data { get; } }
}

namespace SPR.WebAPI.Models
{
    /// <summary>
    /// The same two-value shape as PageModel, declared under SPR.WebAPI.Models.
    /// </summary>
    public class dataList<TData, TPage> { public dataList(TData data, TPage page) { this.data = data; this.page = page; } public TData data { get; } public TPage page { get; } }
}
