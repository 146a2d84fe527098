using System.Xml.Serialization;

namespace FENLARIA.DL.Models
{
    /// <summary>
    /// プロジェクト属性画面情報XMLマッピングクラス（エルサレムプロジェクト）
    /// </summary>
    [XmlRoot("ProjJerusalemModel")]
    public class ProjJerusalemModelXmls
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
        /// プロジェクト名称
        /// </summary>
        [XmlElement("ProjName")]
        public string ProjName { get; set; }

        /// <summary>
        /// 敷地面積
        /// </summary>
        [XmlElement("LotArea")]
        public int LotArea { get; set; }

        /// <summary>
        /// 建物高さ
        /// </summary>
        [XmlElement("BuildingHeight")]
        public int BuildingHeight { get; set; }

        /// <summary>
        /// 座標（X）
        /// </summary>
        [XmlElement("CoordinateX")]
        public int CoordinateX { get; set; }

        /// <summary>
        /// 座標（Y）
        /// </summary>
        [XmlElement("CoordinateY")]
        public int CoordinateY { get; set; }
    }
}
