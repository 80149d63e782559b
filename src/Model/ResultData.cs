using EMSPR.Model.Enum;

namespace EMSPR.Model
{
    /// <summary>
    /// The envelope of every API answer: mate tells success, message and status, data the payload.
    /// </summary>
    public class ResultData
    {
        public Mate mate { get; set; } = new Mate();
        public object data { get; set; }

        public class Mate
        {
            public bool success { get; set; }
            public string message { get; set; }
            public Enum_HttpStatus status { get; set; }
        }
    }

    public class ResultData<T> : ResultData
    {
        public ResultData(T value)
        {
            data = value;
        }
    }
}
