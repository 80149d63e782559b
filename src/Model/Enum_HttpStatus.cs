namespace EMSPR.Model
{
    /// <summary>
    /// Status the API reports in ResultData.mate.status.
    /// </summary>
    public enum Enum_HttpStatus
    {
        OK = 200,
        Ok = 200,
        操作成功 = 200,
        RequestError = 400,
        无效请求 = 400,
        Fail = 400,
        ExpectationFailed = 417,
        ERROR_SERVER = 500,
        Error = 500
    }
}
