/*
 * Pairs a cached list's XML text with the status of that read.
 */
namespace CALRIVEX.Lib.XML
{
    /// <summary>
    /// キャッシュから読んだリスト: XML 文字列とエラーコード（読めなければ -1）
    /// </summary>
    public class ResultDat
    {
        public string XmlData { get; set; }
        public int ErrorCode { get; set; }

        public ResultDat()
        {
            // A new result reads as failed until a caller sets another code.
            ErrorCode = -1;
        }
    }
}
