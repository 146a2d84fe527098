using System.Xml.Serialization;

namespace FENLARIA.DL.Models
{
    /// <summary>
    /// プロジェクト属性画面情報XMLマッピングクラス（テルアビブプロジェクト）
    /// </summary>
    [XmlRoot("ProjTelAvivModel")]
    public class ProjTelAvivModelXmls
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
    }
}
