/*
 * Describes an email notice: its subject, body, message, user codes, a text send flag, a retry
 * count and source identifiers.
 */
using System;

namespace EMSPR.Model
{
    public class COM_EmailNotice
    {
        /// <summary>
        /// Text here, while the Proc_ classes hold FORMID as a Guid.
        /// </summary>
        public string FORMID { get; set; }
        public string Incident { get; set; }
        public string IsSend { get; set; }
        public string Mail_Body { get; set; }
        public string Mail_Subject { get; set; }
        public string Message { get; set; }
        public string ProcessName { get; set; }
        public string RemindUserCode { get; set; }
        public int? RetryCount { get; set; }
        public string TableName { get; set; }
        public string CC_UserCode { get; set; }
        public DateTime? Create_On { get; set; }
    }
}
