namespace Core.Src.MultiLang
{
    /// <summary>
    /// Per-control tag settings. Every value, including maximum length and column width, is stored
    /// as a string, so callers parse numbers themselves.
    /// </summary>
    public class TagInfo
    {
        /// <summary>  
        /// 资源id  
        /// </summary>  
        public string rsid { get; set; }

        /// <summary>  
        /// 控件初始状态  
        /// </summary>  
        public string state { get; set; }

        /// <summary>  
        /// 是否必输  
        /// </summary>  
        public string isrq { get; set; }

        /// <summary>  
        /// 输入最大长度  
        /// </summary>  
        public string maxl { get; set; }

        /// <summary>  
        /// 何时触发绑定  
        /// </summary>  
        public string updt { get; set; }

        /// <summary>  
        /// 数据绑定字段名  
        /// </summary>  
        public string dbfd { get; set; }

        /// <summary>  
        /// 输出数据格式  
        /// </summary>  
        public string dbty { get; set; }

        /// <summary>  
        /// 网格列宽  
        /// </summary>  
        public string colw { get; set; }

    }
}
