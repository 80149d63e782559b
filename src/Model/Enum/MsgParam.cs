namespace EMSPR.Model.Enum
{
    public static class MsgParam
    {
        /// <summary>A required parameter is missing.</summary>
        public const Enum_Message PARAM_MUST = Enum_Message.MSG_NO_PARAM;
    }
}
