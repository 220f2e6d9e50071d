/*
 * Describes the XML setup model of an add-in installer and the steps that turn it into registry
 * work. Its classes carry XmlSerializer attributes for their XML shape, and MergeWith combines
 * several parsed SetupInfor objects. OnInitializing then folds calculated params into Params,
 * substitutes $(name) tokens, expands enum-driven platform keys into copies and drops the copies
 * whose condition fails. OnFeatureInstalled expands and filters the entry sections and writes
 * FeatureEntries, and OnAddinsInstalled writes ProductEntries through RegEditHelper, recording
 * changes in an InstalledXmlHelper. Keys, Items and SubStrings form a tree of Attribute nodes that
 * are deep-copied by serialization, so each expanded copy is independent.
 */
using System;
using System.CodeDom;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Permissions;
using Microsoft.Win32;

namespace Setup
{
    /// <summary>
    /// Serves only as a container of nested types and holds no state of its own.
    /// </summary>
    public class SetupHelper
    {
        #region Enum Definition
        public enum ENUM_SetupTab
        {
            Welcome,      
            Authorization,  
            ChoosePlatforms,  
            ChooseComponents,  
            Ready,
            Installing,
            Finish,
            Interrupt,
            MaintainMode
        }

        public enum RegBehavior
        {
            Create,
            Add,
            AddOrCreate,
            CreatePermanently
        }

        /// <summary>
        /// Item.Type parses the XML type attribute into this enum with Enum.Parse, so the attribute
        /// must spell a member name exactly, case included, or the getter throws.
        /// </summary>
        public enum ItemType
        {
            DWORD,
            BINARY,
            STRING,
            STRINGLIST,
            LINE
        }

        /// <summary>
        /// Item.Behavior parses the behavior attribute into this enum with the same exact-name
        /// rule.
        /// </summary>
        public enum ItemBehavior
        {
            Read,
            Create,
            Add,
            AddOrCreate,
            Local
        }

        /// <summary>
        /// Key.Behavior parses the behavior attribute into this enum; RegEntry treats Create and
        /// CreatePermanently as keys to create.
        /// </summary>
        public enum KeyBehavior
        {
            Find,
            Create,
            CreatePermanently
        }

        /// <summary>
        /// Fixed enumerables drive Attribute.Expand, while Evaluate ones serve as one-item
        /// templates for Enumerable.CreateFrom.
        /// </summary>
        public enum EnumerableType
        {
            Fixed,
            Evaluate
        }
        #endregion

        #region Data structure stored in SetupMain
        /// <summary>
        /// Filled by OnInitializing through reflection: each property takes the Text of the first
        /// Param whose name equals the property name exactly, and properties with no such Param
        /// stay null. UninstRegPath is overwritten afterwards from AddinsReg.
        /// </summary>
        public class ParamDetail
        {
            public string AddinsFolder { get; set; }
            public string AddinsLisp { get; set; }
            public string AddinsCompany { get; set; }
            public string AddinsUrl { get; set; }
            public string AddinsPublisher { get; set; }
            public string CadAbbr { get; set; }
            public string CadStartupKey { get; set; }
            public string CadStartupValue { get; set; }
            public string CadTrustKey { get; set; }
            public string CadTrustValue { get; set; }
            public string CadCompany { get; set; }
            public string CadTitle { get; set; }
            public string CadVersion { get; set; }
            public string CadRelease { get; set; }
            public string CadCode { get; set; }
            public string AddinsType { get; set; }
            public string AddinsProduct { get; set; }
            public string AddinsReg { get; set; }
            public string CadProcess { get; set; }
            public string CadDocLisp { get; set; }
            public string UninstRegPath { get; set; }
        }

        public struct PlatformData
        {
            public Dictionary<string, string> mapEnumItems;
            public List<string> listProfiles;
        }

        public class DetailBase
        {
            public string Name { get; set; }
            public bool IsChecked { get; set; }
        }

        public class PlatformDetail : DetailBase
        {
            public string Reg { get; set; }
            public string BuildPlatform { get; set; }
            public string Location { get; set; }
            public string LanSupport { get; set; }
        }

        public class ComponentDetail : DetailBase
        {
            public string Description { get; set; }
        }
        #endregion

        #region Xml object definition

        /// <summary>
        /// Each &lt;Item&gt; element of the package list becomes a SimpleItem with a name attribute
        /// and a text value.
        /// </summary>
        [XmlRoot("PackageInfor")]
        public class PackageInfor
        {
            [XmlElement("Item")]
            public List<SimpleItem> Packages;
        }

        //Each setup xml has one SetupInfor. Main setup xml has other Setup xmls as features
        [XmlRoot("SetupInfor")]
        public class SetupInfor
        {
            [XmlElement("Config")]
            public Config Config;

            [XmlElement("Feature")]
            public Feature Features;

            /// <summary>
            /// Global name/value pairs used for $(name) substitution; their order matters because
            /// ReplaceParams applies them one after another.
            /// </summary>
            [XmlElement("Param")]
            public List<SimpleItem> Params;

            /// <summary>
            /// Params whose own values may hold tokens; OnInitializing substitutes them, moves them
            /// into Params and empties this list.
            /// </summary>
            [XmlElement("ParamCalc")]
            public List<SimpleItem> ParamsCalc;

            /// <summary>
            /// Searched before any nested enumerables during lookup, so a global enumerable hides a
            /// nested one of the same name and type.
            /// </summary>
            [XmlElement("Enumerable")]
            public List<Enumerable> Enumerables;

            [XmlElement("Platform")]
            public List<Key> Platforms;

            [XmlElement("ProductEntries")]
            public RegEntry ProductEntries { get; set; }

            [XmlElement("FeatureEntries")]
            public RegEntry FeatureEntries { get; set; }

            [XmlElement("ProductFile")]
            public FileEntry ProductFile { get; set; }

            /// <summary>
            /// Not read from the XML; it holds values only after OnInitializing has run.
            /// </summary>
            [XmlIgnore]
            public ParamDetail ParamDetail = new ParamDetail();
            

            /// <summary>
            /// Needs the Params, ParamsCalc and Platforms lists and all three entry objects to be
            /// set, as each is dereferenced without a null check.
            /// </summary>
            public void OnInitializing()
            {
                //put ParamsCalc into Params
                foreach (var item in ParamsCalc)
                {
                    // Each calculated param is substituted against Params as they stand before it
                    // is added, so it can use plain params and calculated ones listed before it;
                    // e.g. Root=C:\A then Dir=$(Root)\B gives Dir=C:\A\B, but a token naming a
                    // later calculated param stays unreplaced.
                    item.Replace(this);
                    Params.Add(item);
                }
                ParamsCalc.Clear();

                //replace params in platforms keys
                foreach (var platform in Platforms)
                {
                    // Global substitution runs before expansion, so tokens not found in Params
                    // stay in place for the enum items to fill during Expand.
                    platform.Replace(this);
                }

                //replace global params
                ProductEntries.Replace(this);
                // Entry sections get only global substitution here; their expansion and filtering
                // wait until OnFeatureInstalled.
                FeatureEntries.Replace(this);
                ProductFile.Replace(this);

                //expand enumerable with global params
                ExpandEnumerable(null, ref Platforms);

                //filter condition with global params
                FilterCondition(ref Platforms);


                // assign all param to ParamDetail
                foreach (var detail in ParamDetail.GetType().GetProperties())
                {
                    // Stops at the first Param with a matching name, so with repeated names only
                    // the earliest value reaches ParamDetail.
                    foreach (var param in Params)
                    {
                        if (param.Name == detail.Name)
                        {
                            detail.SetValue(ParamDetail, param.Text, null);
                            break;
                        }
                    }
                }

                //fill component related
                ParamDetail.UninstRegPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\" + ParamDetail.AddinsReg;
            }


            /// <summary>
            /// Expands and filters all three entry sections but applies only FeatureEntries.
            /// OnAddinsInstalled does no expansion of its own, so ProductEntries reach it in the
            /// shape this call leaves them. Filtering follows expansion so that conditions compare
            /// values already substituted from enum items.
            /// </summary>
            public void OnFeatureInstalled(ref InstalledXmlHelper installedXml)
            {
                //expand enumerable with global params
                ExpandEnumerable(null, ref ProductEntries.Keys);
                ExpandEnumerable(null, ref FeatureEntries.Keys);
                ExpandEnumerable(null, ref ProductFile.Keys);

                //filter condition with global params
                FilterCondition(ref ProductEntries.Keys);
                FilterCondition(ref FeatureEntries.Keys);
                FilterCondition(ref ProductFile.Keys);

                FeatureEntries.DoEntryOperation(ref installedXml);
            }


            /// <summary>
            /// Writes ProductEntries as they already stand and adds its changes to installedXml.
            /// </summary>
            public void OnAddinsInstalled(ref InstalledXmlHelper installedXml)
            {
                ProductEntries.DoEntryOperation(ref installedXml);
            }


            /// <summary>
            /// Appends listMerge to listThis and rejects any name clash. When listThis is null it
            /// takes the listMerge reference itself, so both SetupInfor objects then share that
            /// list. Each new item is checked against every item present, including ones added
            /// earlier in the same merge; e.g. merging [A,B] into [C] gives [C,A,B], while merging
            /// [A,A] throws on the second A.
            /// </summary>
            protected void MergeListItem<T>(ref List<T> listThis, List<T> listMerge) where T : NameNode
            {
                if (listThis == null)
                {
                    listThis = listMerge;
                    return;
                }

                if (listMerge == null)
                    return;

                foreach (var item in listMerge)
                {
                    foreach (var itemThis in listThis)
                    {
                        if (itemThis.Name == item.Name)
                            throw new Exception("Duplicated item in list");
                    }
                    listThis.Add(item);
                }
            }


            /// <summary>
            /// Combines another parsed setup file into this one. Config, Features and the three
            /// entry sections are single-valued: the first file to define one keeps it, and a
            /// second definition throws. List sections are concatenated through MergeListItem.
            /// ParamsCalc items merged after OnInitializing are not moved into Params, since only
            /// that method moves them.
            /// </summary>
            public void MergeWith(SetupInfor item)
            {
                if (Config == null)
                    Config = item.Config;
                else
                {
                    if(item.Config != null)
                        throw new Exception("Duplicated Config");
                }

                if (Features == null)
                    Features = item.Features;
                else
                {
                    if(item.Features != null)
                        throw new Exception("Duplicated Features");
                }

                MergeListItem(ref Params, item.Params);

                MergeListItem(ref ParamsCalc, item.ParamsCalc);

                MergeListItem(ref Enumerables, item.Enumerables);

                MergeListItem(ref Platforms, item.Platforms);

                if (ProductEntries == null)
                    ProductEntries = item.ProductEntries;
                else
                {
                    if(item.ProductEntries != null)
                        throw new Exception("Duplicated ProductEntries");
                }
                
                if (FeatureEntries == null)
                    FeatureEntries = item.FeatureEntries;
                else
                {
                    if(item.FeatureEntries != null)
                        throw new Exception("Duplicated FeatureEntries");
                }
                
                if (ProductFile == null)
                    ProductFile = item.ProductFile;
                else
                {
                    if(item.ProductFile != null)
                        throw new Exception("Duplicated ProductFile");
                }
                
            }


            /// <summary>
            /// Replaces each $(name) token by plain ordinal, case-sensitive string replacement,
            /// taking values from global Params or, when enumItem is given, only from that item's
            /// Items, never both. Unknown tokens remain. Values apply in list order, so with A=$(B)
            /// then B=1 the text $(A) becomes 1, while with the order reversed it ends as $(B).
            /// Null input returns null.
            /// </summary>
            public string ReplaceParams(string strOrient, EnumItem enumItem=null)
            {
                if (strOrient == null)
                    return null;

                if (enumItem == null) //assign global params
                {
                    foreach (var param in Params)
                    {
                        strOrient = strOrient.Replace("$(" + param.Name + ")", param.Text);
                    }
                }
                else //assign enum item params
                {
                    foreach (var param in enumItem.Items)
                    {
                        strOrient = strOrient.Replace("$(" + param.Name + ")", param.Text);
                    }
                }
                
                return strOrient;
            }


            /// <summary>
            /// Runs passes until no item expands. In each pass an item with an enum name is
            /// replaced by one copy per EnumItem, each copy losing that name from Enums, while
            /// other items are cloned across; the new list replaces listItems only if something
            /// expanded. Enums of A;B, with A holding 2 items and B 3, gives 2 copies after the
            /// first pass and 6 after the second, and a third pass finds nothing and keeps the
            /// list, whose children Expand has expanded in place.
            /// </summary>
            public void ExpandEnumerable<T>(List<Enumerable> additionalEnumerable, ref List<T> listItems) where T : Attribute 
            {                
                bool bExist = true;
                while (bExist)
                {
                    List<T> newlistItems = new List<T>();
                    bExist = false;

                    foreach (var item in listItems)
                    {
                        if (item.Expand(this, additionalEnumerable, ref newlistItems))
                        {
                            bExist = true;
                        }
                        else
                            newlistItems.Add((T)item.Clone());
                    }

                    if (bExist)
                        listItems = newlistItems;
                }

            }


            /// <summary>
            /// Returns the first enumerable matching both name and type, looking in Enumerables
            /// before additionalEnumerable, or null if neither has one; Enumerables must be
            /// non-null.
            /// </summary>
            protected Enumerable GetEnumerableAt(string szEnum, EnumerableType eType, List<Enumerable> additionalEnumerable=null)
            {
                foreach (var item in Enumerables)
                {
                    if (item.Type == eType && item.Name == szEnum)
                        return item;
                }

                if (additionalEnumerable != null)
                {
                    foreach (var item in additionalEnumerable)
                    {
                        if (item.Type == eType && item.Name == szEnum)
                            return item;
                    }
                }

                return null;
            }


            /// <summary>
            /// Evaluate enumerables are the templates that Enumerable.CreateFrom fills.
            /// </summary>
            public Enumerable GetTemplateEnumerable(string szEnum, List<Enumerable> additionalEnumerable = null)
            {
                return GetEnumerableAt(szEnum, EnumerableType.Evaluate, additionalEnumerable);
            }


            /// <summary>
            /// Only Fixed enumerables are used when Expand multiplies a node.
            /// </summary>
            public Enumerable GetFixedEnumerable(string szEnum, List<Enumerable> additionalEnumerable = null)
            {
                return GetEnumerableAt(szEnum, EnumerableType.Fixed, additionalEnumerable);
            }


            /// <summary>
            /// Walks backwards so that RemoveAt does not shift items still to be visited. Each
            /// condition is evaluated and then cleared, so a later filter pass over the same items
            /// keeps them, and SubFilter carries the filtering into child lists. A malformed
            /// condition throws instead of dropping the item.
            /// </summary>
            public void FilterCondition<T>(ref List<T> list) where T: Attribute 
            {
                for (int i = list.Count-1; i >= 0; i--)
                {
                    T item = list[i];
                    if(!item.IsValidCondition())
                        list.RemoveAt(i);

                    item.Condition = null;
                    item.SubFilter(this);
                }

            }

        }

        /// <summary>
        /// Only one merged setup file may supply this section.
        /// </summary>
        public class Config
        {
            [XmlElement("Language")]
            public string Language { get; set; }
        }
        
        /// <summary>
        /// Each &lt;Item&gt; element is kept as a plain string.
        /// </summary>
        public class Feature
        {
            [XmlElement("Item")]
            public List<string> Items { get; set; }
        }

        #endregion

    
        #region Model data structure: Cloneable, NameNode, SimpleItem, Attribute
        /// <summary>
        /// Base for nodes that take token substitution and can be deep-copied.
        /// </summary>
        [Serializable]
        public abstract class Cloneable : ICloneable
        {
            public abstract void Replace(SetupHelper.SetupInfor infor, SetupHelper.EnumItem enumItem=null);

            /// <summary>
            /// Deep-copies by writing this object with a DataContractSerializer for its runtime
            /// type into memory and reading it back, so the copy shares no nested lists with the
            /// source. Any exception during the round trip is caught and null is returned in its
            /// place.
            /// </summary>
            public object Clone()
            {
                try
                {
                    using (MemoryStream mStream = new MemoryStream())
                    {
                        DataContractSerializer serializer = new DataContractSerializer(GetType());
                        serializer.WriteObject(mStream, this);

                        // Rewinds the stream so that reading starts at the data just written.
                        mStream.Seek(0, SeekOrigin.Begin);
                        return serializer.ReadObject(mStream);
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }


        /// <summary>
        /// The name comes from the XML name attribute, is itself open to substitution, and is the
        /// value used in duplicate checks and lookups.
        /// </summary>
        [Serializable]
        public abstract class NameNode : Cloneable
        {
            [XmlAttribute("name")]
            public string Name { get; set;}

            public override void Replace(SetupHelper.SetupInfor infor, SetupHelper.EnumItem enumItem=null)
            {
                Name = infor.ReplaceParams(Name, enumItem);
            }
        }


        /// <summary>
        /// A name/value pair whose value is the element text.
        /// </summary>
        [Serializable]
        public class SimpleItem : NameNode
        {
            [XmlText]
            public string Text { get; set; }

            /// <summary>
            /// Substitutes in the value and then in the name.
            /// </summary>
            public override void Replace(SetupHelper.SetupInfor infor, SetupHelper.EnumItem enumItem=null)
            {
                Text = infor.ReplaceParams(Text, enumItem);
                base.Replace(infor, enumItem);
            }
        }


        /// <summary>
        /// Base for tree nodes that can be multiplied by enumerables and dropped by conditions.
        /// </summary>
        [Serializable]
        public abstract class Attribute : NameNode
        {
            /// <summary>
            /// Semicolon-separated names of Fixed enumerables; Expand consumes the first one each
            /// time and removes it from the copies, until Enums becomes null.
            /// </summary>
            [XmlAttribute("enum")]
            public string Enums { get; set; }

            /// <summary>
            /// A single comparison of two operands such as $(Ver)&gt;=24, evaluated after
            /// substitution; null keeps the node.
            /// </summary>
            [XmlAttribute("condition")]
            public string Condition { get; set; }

            /// <summary>
            /// Raw behavior attribute; Key and Item each parse it into their own enum.
            /// </summary>
            [XmlAttribute("behavior")]
            public string BehaviorString { get ;set ;}

            /// <summary>
            /// An operand wrapped in single quotes is compared as a string with the
            /// culture-sensitive string.CompareTo, an unquoted one is parsed as an int, and mixing
            /// the two throws. Quoting is judged by how many characters the trims removed: none
            /// means unquoted, one at each end means quoted, and any other count, as in 'a or
            /// ''a'', throws.
            /// </summary>
            protected static bool IsValidCondition(string szOperator, string szLeft, string szRight)
            {
                string szTemp = szLeft;
                szTemp = szTemp.TrimStart('\'');
                szTemp = szTemp.TrimEnd('\'');
                bool isLeftString;
                if (szTemp.Length == szLeft.Length)
                    isLeftString = false;
                else if (szTemp.Length + 2 == szLeft.Length)
                    isLeftString = true;
                else
                    throw new Exception("Invalid condition left item");
                string szLeftValue = szTemp;

                szTemp = szRight;
                szTemp = szTemp.TrimStart('\'');
                szTemp = szTemp.TrimEnd('\'');
                bool isRightString;
                if (szTemp.Length == szRight.Length)
                    isRightString = false;
                else if (szTemp.Length + 2 == szRight.Length)
                    isRightString = true;
                else
                    throw new Exception("Invalid condition right item");

                // Holds a negative, zero or positive result as the left operand is less, equal or
                // greater, so one operator switch serves both kinds; e.g. '10' < '9' holds as
                // strings, while 10 < 9 fails as numbers.
                int result = 0;
                if (isLeftString && isRightString)
                    result = szLeftValue.CompareTo(szTemp);
                else if (!isLeftString && !isRightString)
                {
                    int iLeft = int.Parse(szLeft);
                    int iRight = int.Parse(szRight);
                    if (iLeft == iRight)
                        result = 0;
                    else if (iLeft < iRight)
                        result = -1;
                    else
                        result = 1;
                }
                else
                {
                    throw new Exception("condition parameters mismatched");
                }

                switch (szOperator)
                {
                    case "==":
                        return result == 0;
                    // != and <> are the same operator.
                    case "!=":
                    case "<>":
                        return result != 0;
                    case "<":
                        return result < 0;
                    case ">":
                        return result > 0;
                    case "<=":
                        return result <= 0;
                    case ">=":
                        return result >= 0;
                    default:
                        throw new Exception("Invalid condition operator");
                }
            }

            /// <summary>
            /// Splits Condition on the first operator in the list that yields exactly two non-empty
            /// parts. Two-character operators are tried before &lt; and &gt;, so a&lt;=b splits on
            /// &lt;= into a and b rather than on &lt; into a and =b. A condition with no such
            /// operator, or with an empty side such as a==, throws.
            /// </summary>
            public bool IsValidCondition()
            {
                if (Condition == null)
                    return true;

                string[] aStrings = new[] { "==", "!=", "<>", "<=", ">=", "<", ">" };
         
                foreach (var op in aStrings)
                {
                    string[] results = Condition.Split(new[] { op }, StringSplitOptions.RemoveEmptyEntries);
                    if (results.Length == 2)
                    {
                        return IsValidCondition(op, results[0], results[1]);
                    }
                }

                throw new Exception("Invalid condition string");
            }

            /// <summary>
            /// Drops every occurrence of the exact name and sets Enums to null once nothing is
            /// left, which is how Expand sees that a copy has no enum to expand; with Enums already
            /// null it throws.
            /// </summary>
            protected void RemoveEnumItem(string szRemove)
            {
                if (Enums == null)
                    throw new Exception("No remaining enumerables to remove");

                string[] arr = Enums.Split(';');
                List<string> listNew = new List<string>();
                foreach (var val in arr)
                {
                    if(val != szRemove)
                        listNew.Add(val);
                }

                if (listNew.Count > 0)
                    Enums = string.Join(";", listNew);
                else
                    Enums = null;

                return;
            }

            /// <summary>
            /// Substitutes in the condition and the name; subclasses first substitute their own
            /// children.
            /// </summary>
            public override void Replace(SetupHelper.SetupInfor infor, SetupHelper.EnumItem enumItem=null)
            {
                Condition = infor.ReplaceParams(Condition, enumItem);
                base.Replace(infor, enumItem);
            }

            /// <summary>
            /// Multiplies this node by the first enumerable named in Enums. Each copy is cloned
            /// from this node, substituted with one EnumItem's values, has its children expanded,
            /// and loses the enumerable's name from Enums; the copies go into newList and true is
            /// returned. With no enum name, or an enumerable with an empty item list, only the
            /// children are expanded in place, and false tells the caller to keep the node. A name
            /// with no Fixed enumerable throws.
            /// </summary>
            public bool Expand<T>(SetupHelper.SetupInfor infor, List<SetupHelper.Enumerable> additionalEnumerable, ref List<T> newList) where T : Attribute 
            {
                List<T> listNewItems = new List<T>();

                if (Enums != null)
                {
                    string[] arr = Enums.Split(';');
                    if (arr.Length > 0)
                    {
                        SetupHelper.Enumerable enumerable = infor.GetFixedEnumerable(arr[0], additionalEnumerable);
                        if (enumerable == null)
                            throw new Exception("Invalide Enumerable");

                        foreach (SetupHelper.EnumItem item in enumerable.Items)
                        {
                            T itemExpand = (T)Clone();
                            itemExpand.Replace(infor, item);
                            // The EnumItem's nested enumerables are passed down here, so the
                            // children of a copy can expand by names that exist only inside that
                            // item.
                            itemExpand.SubExpand(infor, item.Enumerables);
                            itemExpand.RemoveEnumItem(enumerable.Name);
                            listNewItems.Add(itemExpand);
                        }
                    }
                }

                if (listNewItems.Count > 0)
                {
                    newList.AddRange(listNewItems);
                    return true;
                }

                SubExpand(infor, additionalEnumerable);
                return false;
            }

            /// <summary>
            /// Expands the node's child lists, passing on the extra enumerables.
            /// </summary>
            protected abstract void SubExpand(SetupHelper.SetupInfor infor, List<SetupHelper.Enumerable> additionalEnumerable);

            /// <summary>
            /// Filters the node's child lists by their conditions.
            /// </summary>
            public abstract void SubFilter(SetupHelper.SetupInfor infor);

        }

        #endregion

        #region Register data structure: Key, Item, Entry

        /// <summary>
        /// Registry key node: Name holds the key path, Items its values and Keys its subkeys.
        /// </summary>
        [Serializable]
        public class Key : Attribute
        {
            [XmlElement("Item")]
            public List<Item> Items;

            [XmlElement("Key")]
            public List<Key> Keys;

            /// <summary>
            /// Parsed on every read, so an unknown name throws at that point; setting null leaves
            /// BehaviorString unchanged.
            /// </summary>
            [XmlIgnore]
            public SetupHelper.KeyBehavior? Behavior
            {
                get
                {
                    if (BehaviorString == null)
                        return null;

                    return (SetupHelper.KeyBehavior)Enum.Parse(typeof(SetupHelper.KeyBehavior), BehaviorString);
                }
                set
                {
                    if (value != null)
                        BehaviorString = value.ToString();
                }
            }

            /// <summary>
            /// Substitutes in subkeys and items before its own name and condition; both lists must
            /// be non-null.
            /// </summary>
            public override void Replace(SetupHelper.SetupInfor infor, SetupHelper.EnumItem enumItem=null)
            {
                foreach (var key in Keys)
                {
                    key.Replace(infor, enumItem);
                }
                foreach (var item in Items)
                {
                    item.Replace(infor, enumItem);
                }

                base.Replace(infor, enumItem);
            }

            protected override void SubExpand(SetupHelper.SetupInfor infor, List<SetupHelper.Enumerable> additionalEnumerable)
            {
                infor.ExpandEnumerable(additionalEnumerable, ref Keys);
                infor.ExpandEnumerable(additionalEnumerable, ref Items);
            }

            public override void SubFilter(SetupHelper.SetupInfor infor)
            {
                infor.FilterCondition(ref Keys);
                infor.FilterCondition(ref Items);
            }
        }


        /// <summary>
        /// Registry value node whose SubString children are substituted, expanded and filtered
        /// along with it.
        /// </summary>
        [Serializable]
        public class Item : Attribute 
        {
            [XmlElement("SubString")]
            public List<Item> SubString;

            [XmlAttribute("type")]
            public string TypeString { get; set; }

            [XmlText]
            public string Text { get; set; }

            /// <summary>
            /// Parsed from the type attribute on every read; setting null leaves TypeString
            /// unchanged.
            /// </summary>
            [XmlIgnore]
            public SetupHelper.ItemType? Type
            {
                get
                {
                    if (TypeString == null)
                        return null;
                    return (SetupHelper.ItemType)Enum.Parse(typeof(SetupHelper.ItemType), TypeString);
                }
                set
                {
                    if (value != null)
                        TypeString = value.ToString();
                }
            }

            [XmlIgnore]
            public SetupHelper.ItemBehavior? Behavior
            {
                get
                {
                    if (BehaviorString == null)
                        return null;
                    return (SetupHelper.ItemBehavior)Enum.Parse(typeof(SetupHelper.ItemBehavior), BehaviorString);
                }
                set
                {
                    if (value != null)
                        BehaviorString = value.ToString();
                }
            }

            /// <summary>
            /// SubString must be non-null, even when it has no elements.
            /// </summary>
            public override void Replace(SetupHelper.SetupInfor infor, SetupHelper.EnumItem enumItem=null)
            {
                foreach(Item item in SubString)
                {
                    item.Replace(infor, enumItem);
                }
                Text = infor.ReplaceParams(Text, enumItem);

                base.Replace(infor, enumItem);
            }

            protected override void SubExpand(SetupHelper.SetupInfor infor, List<SetupHelper.Enumerable> additionalEnumerable)
            {
                infor.ExpandEnumerable(additionalEnumerable, ref SubString);
            }

            public override void SubFilter(SetupHelper.SetupInfor infor)
            {
                if(Text != null)
                    Text = Text.Trim(); //avoid parse error to xml

                infor.FilterCondition(ref SubString);
            }
        }


        /// <summary>
        /// A section holding top-level keys; it only takes substitution itself, while SetupInfor
        /// expands and filters its Keys.
        /// </summary>
        [Serializable]
        public abstract class Entry : Cloneable 
        {
            [XmlElement("Key")]
            public List<Key> Keys;

            /// <summary>
            /// Applies the section and records what it changed in installedXml.
            /// </summary>
            public abstract bool DoEntryOperation(ref InstalledXmlHelper installedXml);

            public override void Replace(SetupHelper.SetupInfor infor, SetupHelper.EnumItem enumItem=null)
            {
                foreach (Key key in Keys)
                {
                    key.Replace(infor, enumItem);
                }
            }
        }

        [Serializable]
        public class RegEntry : Entry 
        {
            /// <summary>
            /// Walks only the top-level keys and hands each one's subkeys and values to
            /// RegEditHelper. A key counts as one to create when its behavior is Create or
            /// CreatePermanently; a missing behavior is handled like Find. Keys for which
            /// IsRegExists returns false are skipped, and the method returns false in every case.
            /// </summary>
            public override bool DoEntryOperation(ref InstalledXmlHelper installedXml)
            {
                foreach (var k in Keys)
                {
                    RegistryKey regKey;
                    bool isCreate = (k.Behavior == SetupHelper.KeyBehavior.Create
                        || k.Behavior == SetupHelper.KeyBehavior.CreatePermanently);

                    if( RegEditHelper.IsRegExists(k.Name, isCreate, out regKey) )
                    {
                        if (isCreate)   //new key
                        {
                            RegDetails detail = new RegDetails()
                            {
                                Text = "",
                                Name = "",
                                Path = k.Name,
                                BehaviorString = k.BehaviorString
                            };

                            // A key of a create behavior is recorded for uninstall under that
                            // behavior, with empty Text and Name as the marker for the whole key;
                            // one that was there already is recorded too, so that a repair keeps
                            // the add-in's own key in the record.
                            RegEditHelper.AddInstalledRegInfor(detail, ref installedXml);
                        }

                        // Keys and Items must be non-null here, even when empty.
                        if (k.Keys.Count > 0)
                        {
                            RegEditHelper.ModifyReg(regKey, k.Name, k.Keys, ref installedXml);
                        }

                        if (k.Items.Count > 0)
                        {
                            // Values get the key path with everything up to the first backslash
                            // removed, e.g. HKEY_CURRENT_USER\Software\X becomes Software\X,
                            // whereas subkeys get the full path; a path without a backslash passes
                            // whole, as IndexOf gives -1.
                            RegEditHelper.ProcessRegItem(regKey, k.Name.Substring(k.Name.IndexOf('\\') + 1), k.Items, ref installedXml);
                        }
                    }
                }
                return false;
            }
        }
    

        /// <summary>
        /// Its keys are substituted, expanded and filtered like the registry sections, but applying
        /// it changes nothing and returns false.
        /// </summary>
        [Serializable]
        public class FileEntry : Entry
        {
            public override bool DoEntryOperation(ref InstalledXmlHelper installedXml)
            {
                return false;
            }
        }

        #endregion

        #region Reg Actions XmlActionParser
        /// <summary>
        /// Named set of EnumItems; each item supplies the token values for one expanded copy.
        /// </summary>
        [Serializable]
        public class Enumerable : NameNode
        {
            [XmlAttribute("type")]
            public SetupHelper.EnumerableType Type { get; set; }

            [XmlElement("EnumItem")]
            public List<EnumItem> Items { get; set; }


            /// <summary>
            /// Builds one EnumItem from an Evaluate template that has exactly one item: the item is
            /// cloned, each map entry sets the value of the same-named item (an unknown name
            /// throws), and every value must end up non-null. The result is appended to this
            /// enumerable's Items and also returned. E.g. a template whose Ver and Path have no
            /// value, with a map of Ver=24 and Path=R24, adds an item with those values, while a
            /// map of Ver alone throws.
            /// </summary>
            public EnumItem CreateFrom(Enumerable Template, Dictionary<string, string> mapItems)
            {
                if(Template.Type != SetupHelper.EnumerableType.Evaluate)
                    throw new Exception("Invalide enumerable template");
                if(Template.Items.Count != 1)
                    throw new Exception("Invalide enumerable template");

                EnumItem itemNew = (EnumItem)(Template.Items[0].Clone());
                foreach (var item in mapItems)
                {
                    itemNew.SetItem(item.Key, item.Value);
                }

                foreach (var item in itemNew.Items)
                {
                    if(item.Text == null)
                        throw new Exception("Evaluated enum item not specified");
                }

                if (Items == null)
                    Items = new List<EnumItem>();
                Items.Add(itemNew);

                return itemNew;
            }


            /// <summary>
            /// Puts this enumerable in place of the first same-named entry in enumerableList after
            /// retyping it as Fixed under szEnum, so Expand can find it. With no match it throws,
            /// though Name and Type have already been changed by then.
            /// </summary>
            public void AssignTo(List<Enumerable> enumerableList, string szEnum)
            {
                //enumerable may contain nested enumerables
                //avoid deleting these enums forever even if it's not instantialized here
                Type = SetupHelper.EnumerableType.Fixed;
                Name = szEnum;

                for (int i = 0; i < enumerableList.Count; i++)
                {
                    if (enumerableList[i].Name == szEnum)
                    {
                        enumerableList[i] = this;
                        return;
                    }
                }
                throw new Exception("Invalide enumerable assignment");
            }

        }


        /// <summary>
        /// One row of an enumerable: Items are the token values for one copy, and Enumerables are
        /// the nested enumerables visible to that copy's children.
        /// </summary>
        [Serializable]
        public class EnumItem : Cloneable
        {
            [XmlElement("Enumerable")]
            public List<Enumerable> Enumerables { get; set; }

            [XmlElement("Item")]
            public List<SimpleItem> Items{ get; set; }

            /// <summary>
            /// Sets the first item with that name; a null list or no match throws, so a map can
            /// only fill names the template already has.
            /// </summary>
            public void SetItem(string szName, string szText)
            {
                if (Items != null)
                {
                    foreach (SimpleItem item in Items)
                    {
                        if (item.Name == szName)
                        {
                            item.Text = szText;
                            return;
                        }
                    }
                }
                throw new Exception("Invalid EnumItem name");
            }

            public override void Replace(SetupHelper.SetupInfor infor, SetupHelper.EnumItem enumItem2 = null)
            {
                //do nothing, item's value will be replaced in following condition checking
            }
        }

        #endregion

    }
}
