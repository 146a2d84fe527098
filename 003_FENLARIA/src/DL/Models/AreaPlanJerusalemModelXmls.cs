using System.Collections.Generic;
using System.Xml.Serialization;

namespace FENLARIA.DL.Models
{
    /// <summary>
    /// 地域属性-階属性画面情報XMLマッピングクラス（エルサレムプロジェクト）
    /// </summary>
    [XmlRoot("AreaPlanJerusalemModel")]
    public class AreaPlanJerusalemModelXmls
    {
        /// <summary>
        /// 階名称
        /// </summary>
        [XmlElement("FloorName")]
        public string FloorName { get; set; }

        /// <summary>
        /// 親階情報 - 属性変更を紐づける階情報UIDのデータ
        /// </summary>
        [XmlArrayItem("string")]
        [XmlArray("ParentToPlansUidColl")]
        public List<string> ParentToPlansUidColl { get; set; }

        /// <summary>
        /// 棟数
        /// </summary>
        [XmlElement("BuildingName")]
        public string BuildingName { get; set; }

        /// <summary>
        /// 海抜
        /// </summary>
        [XmlElement("Elevation")]
        public decimal Elevation { get; set; }

        /// <summary>
        /// 地下
        /// </summary>
        [XmlElement("IsUnderground")]
        public bool IsUnderground { get; set; }
    }
}
