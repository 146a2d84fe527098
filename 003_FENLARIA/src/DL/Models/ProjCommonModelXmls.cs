using System;
using System.Xml.Serialization;

namespace FENLARIA.DL.Models
{
    /// <summary>
    /// プロジェクト属性画面情報XMLマッピングクラス（ナショナルプロジェクト）
    /// </summary>
    [XmlRoot("ProjCommonModel")]
    public class ProjCommonModelXmls
    {
        /// <summary>
        /// 棟分類
        /// </summary>
        [XmlElement("MuniType")]
        public string MuniType { get; set; }

        /// <summary>
        /// 縮尺
        /// </summary>
        [XmlElement("Scale")]
        public int Scale { get; set; }

        /// <summary>
        /// 日付
        /// </summary>
        [XmlElement("Date")]
        public DateTime Date { get; set; }
    }
}
