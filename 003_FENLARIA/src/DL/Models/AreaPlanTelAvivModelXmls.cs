using System.Collections.Generic;
using System.Xml.Serialization;

namespace FENLARIA.DL.Models
{
    /// <summary>
    /// 地域属性-階属性画面情報XMLマッピングクラス（テルアビブプロジェクト）
    /// </summary>
    [XmlRoot("AreaPlanTelAvivModel")]
    public class AreaPlanTelAvivModelXmls
    {
        /// <summary>
        /// 階名称
        /// </summary>
        [XmlElement("FloorName")]
        public string FloorName { get; set; }

        /// <summary>
        /// 親階情報 - 属性変更を紐づける階情報UIDのデータ
        /// </summary>
        [XmlArray("ParentToPlansUidColl")]
        [XmlArrayItem("string")]
        public List<string> ParentToPlansUidColl { get; set; }
        /// <summary>
        /// FloorNum
        /// </summary>
        [XmlElement("FloorNum")]
        public int FloorNum { get; set; }
        /// <summary>
        /// Height
        /// </summary>
        [XmlElement("Height")]
        public int Height { get; set; }
        /// <summary>
        /// CoordinateX
        /// </summary>
        [XmlElement("CoordinateX")]
        public int CoordinateX { get; set; }
        /// <summary>
        /// CoordinateY
        /// </summary>
        [XmlElement("CoordinateY")]
        public int CoordinateY { get; set; }
    }
}
