using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Setup
{
    /// <summary>
    /// One registry change made by the setup, written into uninst.xml so that DeleteReg can undo it.
    /// </summary>
    public class RegDetails
    {
        [XmlAttribute("path")]
        public string Path { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("behavior")]
        public string BehaviorString { get; set; }

        [XmlAttribute("text")]
        public string Text { get; set; }

        [XmlIgnore]
        public SetupHelper.RegBehavior Behavior
        {
            get { return (SetupHelper.RegBehavior)Enum.Parse(typeof(SetupHelper.RegBehavior), BehaviorString); }
            set { BehaviorString = value.ToString(); }
        }
    }

    /// <summary>
    /// The registry changes of one component, grouped by its name.
    /// </summary>
    public class CommonReg
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlElement("Reg")]
        public List<RegDetails> ComReg { get; set; }
    }
}
