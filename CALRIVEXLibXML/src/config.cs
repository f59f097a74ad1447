namespace CALRIVEX.Lib.XML
{
    /// <summary>
    /// history.xml の param 要素（key, value, index 属性）
    /// </summary>
    public class config
    {
        public string key;
        public string value;
        public string index;
    }
}
