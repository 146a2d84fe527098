using System.Xml.Serialization;

namespace FENLARIA.DL.Models
{
    /// <summary>
    /// 地域属性 画面情報XMLマッピングクラス（エルサレムプロジェクト）
    /// </summary>
    [XmlRoot("AreaJerusalemModel")]
    public class AreaJerusalemModelXmls
    {
        /// <summary>
        /// 用途区分
        /// </summary>
        [XmlElement("UsageType")]
        public UsageTypeXmls UsageType { get; set; }

        /// <summary>
        /// 用途区分（変更前）
        /// </summary>
        [XmlElement("UsageTypePrev")]
        public UsageTypeXmls UsageTypePrev { get; set; }

        /// <summary>
        /// Height1
        /// </summary>
        [XmlElement("Height1")]
        public int Height1 { get; set; }
    }
}
