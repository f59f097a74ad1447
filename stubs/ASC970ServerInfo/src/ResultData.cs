// Stand-in for the configuration server client's reply (the client library is not in the tree).
namespace CALRIVEX.Lib.ASC970ServerInfo
{
    /// <summary>A reply: the XML text and its error code (-1 until a reply is filled in).</summary>
    public class ResultData
    {
        public string XmlData { get; set; }
        public int ErrorCode { get; set; }

        public ResultData()
        {
            ErrorCode = -1;
        }
    }
}
