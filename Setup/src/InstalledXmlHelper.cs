/*
 * Root object of the installation record, serialized as the InstalledInfor XML element, holding
 * configuration, parameters and the registry entries for components, add-ins and the product.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Setup
{
    [XmlRoot("InstalledInfor")]
    public class InstalledXmlHelper
    {
        [XmlElement("Config")]
        public SetupHelper.Config Config;

        [XmlElement("Param")]
        public SetupHelper.ParamDetail ParamDetails { get; set; }

        [XmlArray("ComponentsReg")]
        public List<CommonReg> ComponentsReg { get; set; }

        [XmlArray("AddinsReg")]
        public List<RegDetails> AddinsReg { get; set; }

        [XmlArray("ProductReg")]
        public List<RegDetails> ProductRegList { get; set; }

        /// <summary>
        /// Every member starts non-null and empty, so the Ext methods can append to a freshly
        /// created record; XmlSerializer also runs this constructor before filling values.
        /// </summary>
        public InstalledXmlHelper()
        {
            Config = new SetupHelper.Config();
            ParamDetails = new SetupHelper.ParamDetail();
            ComponentsReg = new List<CommonReg>();
            AddinsReg = new List<RegDetails>();
            ProductRegList = new List<RegDetails>();
        }
    }
}
