/*
 * Shows the stored attributes of the selected drawing objects in a tree and a field/value grid,
 * grouped by web feature layer and subtype. On load, LoadData builds one record for each object in
 * each feature layer's OriginalIDs, taken from the object's ESRI_ATTRIBUTES extension dictionary.
 * FilterData then keeps only the records for objects in the selection set, stands a group in for
 * any selected member of that group, and builds records for unlisted entities whose layer name
 * contains a feature name. The result, AttributesDic, fills the tree. Selecting a node merges its
 * records into one row per field, shows *VARIES* where values differ, and makes those objects the
 * editor's implied selection. Window position and size are restored on load and saved on close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CADFramework;
using Gssoft.Gscad.DatabaseServices;
using Gssoft.Gscad.EditorInput;
using Gssoft.Gscad.Geometry;
using Gssoft.Gscad.Runtime;

namespace ArcGIS.Forms
{
    public partial class AttributesEditor : Window
    {
        /// <summary>
        /// One grid row: a field name and the single value that all records under the selected node
        /// share, or the localized *VARIES* text.
        /// </summary>
        public class DynamicData
        {
            public string Field { get; set; }
            public string Value { get; set; }
        }
        /// <summary>
        /// Number of selection units after FilterData has let each group stand in for its selected
        /// members; it is the denominator of the count label.
        /// </summary>
        int iTotal;
        SelectionSet m_selSet;
        /// <summary>
        /// Feature name, then bucket name, then records (ExpandoObjects). Each feature has a
        /// default bucket named after the feature itself; the other buckets are subtype values.
        /// </summary>
        Dictionary<string, Dictionary<string, List<object>>> AttributesDic;
        /// <summary>
        /// Feature name mapped to every record LoadData read for that feature. FilterData clears it
        /// and sets it to null once AttributesDic is built.
        /// </summary>
        Dictionary<string, List<object>> FeatureAttributesDic;
        public AttributesEditor(SelectionSet selSet)
        {
            InitializeComponent();
            m_selSet = selSet;
            FeatureAttributesDic = new Dictionary<string, List<object>>();
            iTotal = 0;
            // Replaces the window's resource dictionary with the translation table, so resource
            // lookups in the XAML resolve to localized text.
            this.Resources = RxEntryPoint<ArcGISLocalSetting>.lanSetting.TransTable;
            dataGrdHeader_Field.Header = RxEntryPoint<ArcGISLocalSetting>.L("IDC_AttributeEditor_DataGridHeader_Field");
            dataGrdHeader_Value.Header = RxEntryPoint<ArcGISLocalSetting>.L("IDC_AttributeEditor_DataGridHeader_Value");
        }
        private void Btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Fills the grid, the count label and the implied selection from the records under the
        /// chosen node. A feature node is a TreeViewItem; a subtype child is a plain string,
        /// because each feature item's ItemsSource is a list of strings.
        /// </summary>
        private void TView_treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            int iCount = 0;
            List<ObjectId> impliedSelList = new List<ObjectId>();
            List<DynamicData> dyDataList = new List<DynamicData>();
            List<string> subKeyList = new List<string>();
            object objSelected = tView_treeView.SelectedItem;
            // The transaction is only read from. It opens Group objects so that a group record can
            // be expanded into its member entities.
            using (Transaction trans = Cad.StartTransaction) 
            {
                if (objSelected is TreeViewItem)
                {
                    string szHeader = (objSelected as TreeViewItem).Header.ToString();
                    // For a feature node, the records of every bucket are merged. The count sums
                    // the sizes of all buckets, for example 2 default records plus 3 in one
                    // subtype gives 5.
                    foreach (string subKey in AttributesDic[szHeader].Keys.ToList())
                    {
                        if (iCount == 0)
                        {
                            // The field list comes from the first record of the first bucket only.
                            // A field that appears only in other records gets no row.
                            subKeyList = ((IDictionary<string, object>)AttributesDic[szHeader][subKey][0]).Keys.ToList();
                        }
                        iCount = iCount + AttributesDic[szHeader][subKey].Count;
                    }
                    subKeyList.ForEach(attKey =>
                    {
                        DynamicData dd = new DynamicData();
                        List<string> valueList = new List<string>();
                        dd.Field = attKey;
                        AttributesDic[szHeader].Keys.ToList().ForEach(subKey =>
                        {
                            AttributesDic[szHeader][subKey].ForEach(dyData =>
                            {
                                // Objects are gathered only on the pass for the handle field, so
                                // each record adds its object or objects to the selection exactly
                                // once.
                                if (attKey == ArcGISCommand.TableHeaderFixed.EntityHandle.ToString())
                                {
                                    // A record whose stored type name matches the Group class's
                                    // DXF name stands for a group. All of the group's entities are
                                    // selected instead of the group object.
                                    if (((IDictionary<string, object>)dyData)[ArcGISCommand.TableHeaderFixed.EntityType.ToString()].ToString() == RXObject.GetClass(typeof(Group)).DxfName) 
                                    {
                                        Group polylineGroup = trans.GetObject(Cad.HandleToObjectId(((IDictionary<string, object>)dyData)[attKey].ToString()), OpenMode.ForRead) as Group;
                                        impliedSelList.AddRange(polylineGroup.GetAllEntityIds());
                                    }
                                    else
                                    {
                                        impliedSelList.Add(Cad.HandleToObjectId(((IDictionary<string, object>)dyData)[attKey].ToString()));
                                    }
                                }
                                // A record with fewer fields, such as one without stored
                                // attributes, gives an empty value for a field it lacks.
                                valueList.Add(((IDictionary<string, object>)dyData).TryGetValue(attKey, out object objValue) ? objValue.ToString() : "");
                            });
                        });
                        // Duplicate values collapse. For example, "Open", "Open", "Closed" leaves
                        // two values, so the row shows *VARIES*. Three "Open" values leave one,
                        // which is shown as it is.
                        valueList = valueList.Distinct().ToList();
                        if (valueList.Count == 1)
                        {
                            dd.Value = valueList[0];
                        }
                        else
                        {
                            dd.Value = RxEntryPoint<ArcGISLocalSetting>.L("*VARIES*");
                        }
                        dyDataList.Add(dd);
                    });
                }
                else
                {
                    // For a subtype child, the first feature in dictionary order whose buckets
                    // contain that name supplies the records. The break stops the search there, so
                    // the same subtype name under a later feature is not used.
                    foreach (string szKey in AttributesDic.Keys)
                    {
                        if (AttributesDic[szKey].Keys.Contains(objSelected))
                        {
                            iCount = AttributesDic[szKey][(string)objSelected].Count;
                            // As in the feature branch, the field list is taken from the bucket's
                            // first record.
                            subKeyList = ((IDictionary<string, object>)AttributesDic[szKey][(string)objSelected][0]).Keys.ToList();
                            subKeyList.ForEach(attKey =>
                            {
                                DynamicData dd = new DynamicData();
                                List<string> valueList = new List<string>();
                                dd.Field = attKey;
                                AttributesDic[szKey][(string)objSelected].ForEach(dyData =>
                                {
                                    if (attKey == ArcGISCommand.TableHeaderFixed.EntityHandle.ToString())
                                    {
                                        if (((IDictionary<string, object>)dyData)[ArcGISCommand.TableHeaderFixed.EntityType.ToString()].ToString() == RXObject.GetClass(typeof(Group)).DxfName)
                                        {
                                            Group polylineGroup = trans.GetObject(Cad.HandleToObjectId(((IDictionary<string, object>)dyData)[attKey].ToString()), OpenMode.ForRead) as Group;
                                            impliedSelList.AddRange(polylineGroup.GetAllEntityIds());
                                        }
                                        else
                                        {
                                            impliedSelList.Add(Cad.HandleToObjectId(((IDictionary<string, object>)dyData)[attKey].ToString()));
                                        }
                                    }
                                    // A record that lacks the field adds an empty string. When
                                    // other records do have a value, that makes the row *VARIES*.
                                    valueList.Add(((IDictionary<string, object>)dyData).TryGetValue(attKey, out object objValue) ? objValue.ToString() : "");
                                });
                                valueList = valueList.Distinct().ToList();
                                if (valueList.Count == 1)
                                {
                                    dd.Value = valueList[0];
                                }
                                else
                                {
                                    dd.Value = RxEntryPoint<ArcGISLocalSetting>.L("*VARIES*");
                                }
                                dyDataList.Add(dd);
                            });
                            break;
                        }
                    }
                }
            }
            dataGrd_attributes.ItemsSource = dyDataList;
            // Shown as selected/total, for example "3/10": records under the node against the
            // selection units counted in FilterData.
            lbl_count.Content = string.Format("{0}/{1}", iCount, iTotal);
            // Makes the node's entities the editor's implied (pickfirst) selection, so that a
            // following command can act on them.
            Cad.Editor.SetImpliedSelection(impliedSelList.ToArray());
        }

        /// <summary>
        /// The saved bounds are applied only when a previous close stored them; otherwise the
        /// window keeps its XAML defaults.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_AttributesEditor != null)
            {
                this.Left = RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_AttributesEditor.Left;
                this.Top = RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_AttributesEditor.Top;
                this.Width = RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_AttributesEditor.Width;
                this.Height = RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_AttributesEditor.Height;
            }
            // LoadData has to run first. FilterData returns at once when the per-feature map is
            // empty.
            LoadData();
            FilterData();
        }

        /// <summary>
        /// Stores ActualWidth and ActualHeight, the rendered size, and writes the settings to XML,
        /// so that the next Window_Loaded can restore the bounds.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_AttributesEditor = new ArcGISLocalSetting.WindowInformation();
            RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_AttributesEditor.Left = this.Left;
            RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_AttributesEditor.Top = this.Top;
            RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_AttributesEditor.Width = this.ActualWidth;
            RxEntryPoint<ArcGISLocalSetting>.localSetting.WinInfo_AttributesEditor.Height = this.ActualHeight;
            RxEntryPoint<ArcGISLocalSetting>.localSetting.SaveToXml();
        }

        /// <summary>
        /// Reads the attribute records of the current document's web feature layers. The document's
        /// full path is the key into ArcGISInfoDic.
        /// </summary>
        void LoadData()
        {
            // Clears records from any earlier load, so that the feature names can be added afresh
            // with Add below.
            FeatureAttributesDic?.Clear();
            using (Transaction trans = Cad.StartTransaction)
            {
                ArcGISCommand.ArcGISInfoDic[CadDocument.FullPath].WebFeatureLayers.Keys.ToList().ForEach(featureName =>
                {
                    FeatureAttributesDic.Add(featureName, new List<object>());
                    ArcGISCommand.ArcGISInfoDic[CadDocument.FullPath].WebFeatureLayers[featureName].OriginalIDs.ForEach(obj =>
                    {
                        object attDyncObj = new ExpandoObject();
                        DBObject dbObj;
                        // The first element of each OriginalIDs entry is cast to an ObjectId and
                        // opened only to read.
                        dbObj = trans.GetObject((ObjectId)obj[0], OpenMode.ForRead);
                        ((IDictionary<string, object>)attDyncObj).Add(ArcGISCommand.TableHeaderFixed.EntityHandle.ToString(), dbObj.Handle.ToString());
                        ((IDictionary<string, object>)attDyncObj).Add(ArcGISCommand.TableHeaderFixed.EntityType.ToString(), dbObj.GetRXClass().DxfName);

                        // Objects without an extension dictionary, or without the ESRI_ATTRIBUTES
                        // entry, keep only the handle and type fields.
                        if (dbObj.ExtensionDictionary != ObjectId.Null)
                        {
                            DBDictionary dataDict = trans.GetObject(dbObj.ExtensionDictionary, OpenMode.ForRead) as DBDictionary;
                            if (dataDict.Contains(ArcGISCommand.ArcGISDicKey.ESRI_ATTRIBUTES.ToString()))
                            {
                                DBDictionary attDic = trans.GetObject((ObjectId)dataDict[ArcGISCommand.ArcGISDicKey.ESRI_ATTRIBUTES.ToString()], OpenMode.ForRead) as DBDictionary;
                                foreach (DBDictionaryEntry entry in attDic)
                                {
                                    // Each attribute is the first value of an Xrecord. A "layer"
                                    // attribute on a Polyline, matched in any letter case, takes
                                    // the polyline's current layer instead of the stored value.
                                    if (entry.Key.ToLower() == "layer" && dbObj is Polyline)
                                    {
                                        ((IDictionary<string, object>)attDyncObj).Add(entry.Key, (dbObj as Polyline).Layer);
                                    }
                                    else
                                    {
                                        ((IDictionary<string, object>)attDyncObj).Add(entry.Key, (trans.GetObject(entry.Value, OpenMode.ForRead) as Xrecord).Data.AsArray()[0].Value);
                                    }
                                }
                            }
                        }
                        // The record is stored even when it holds only the handle and type fields.
                        FeatureAttributesDic[featureName].Add(attDyncObj);
                    });
                });
            }
        }
        /// <summary>
        /// Narrows the loaded records to the selection set, sorts them into subtype buckets, builds
        /// AttributesDic and fills the tree.
        /// </summary>
        void FilterData()
        {
            if (FeatureAttributesDic.Count == 0)
            {
                return;
            }
            // Ids of the objects that were selected when the window was opened.
            List<ObjectId> objIdList = m_selSet.GetObjectIds().ToList();
            Dictionary<string, Dictionary<string, List<object>>> attDic = new Dictionary<string, Dictionary<string, List<object>>>();
            FeatureAttributesDic.Keys.ToList().ForEach(featureName => 
            {
                if (!attDic.Keys.Contains(featureName))
                {
                    attDic.Add(featureName, new Dictionary<string, List<object>>());
                }
                // Every feature starts with an empty default bucket keyed by its own name. Records
                // without a subtype go there, and the bucket is dropped again if it stays empty.
                attDic[featureName].Add(featureName, new List<object>());
            });
            using (Transaction trans = Cad.StartTransaction)
            {
                List<ObjectId> filteredObjIdList = new List<ObjectId>();
                List<ObjectId> dyncGroupObjIdList = new List<ObjectId>();
                FeatureAttributesDic.Keys.ToList().ForEach(featureName =>
                {
                    // Collects the ids of the group records once, so that selected members can be
                    // mapped to their group below.
                    List<object> groupList = FeatureAttributesDic[featureName].Where(attGroup =>
                    {
                        return ((IDictionary<string, object>)attGroup)[ArcGISCommand.TableHeaderFixed.EntityType.ToString()].ToString() == RXObject.GetClass(typeof(Group)).DxfName;
                    }).ToList();

                    if (groupList.Count != 0)
                    {
                        groupList.ForEach(dyGroupObj =>
                        {
                            ObjectId dyncGroupObjId = Cad.HandleToObjectId(((IDictionary<string, object>)dyGroupObj)[ArcGISCommand.TableHeaderFixed.EntityHandle.ToString()].ToString());
                            if (!dyncGroupObjIdList.Contains(dyncGroupObjId))
                            {
                                dyncGroupObjIdList.Add(dyncGroupObjId);
                            }
                        });
                    }
                });
                // A selected object that belongs to a known group is replaced by that group, added
                // only once. For example, two selected members of one group count as one unit. An
                // object in no group is kept as it is.
                objIdList.ForEach(objId =>
                {
                    bool bIsSingleEntity = true;
                    dyncGroupObjIdList.ForEach(gpObjId =>
                    {
                        Group group = trans.GetObject(gpObjId, OpenMode.ForRead) as Group;
                        if (group.GetAllEntityIds().Contains(objId))
                        {
                            bIsSingleEntity = false;
                            if (!filteredObjIdList.Contains(gpObjId))
                            {
                                filteredObjIdList.Add(gpObjId);
                            }
                        }
                    });
                    if (bIsSingleEntity)
                    {
                        filteredObjIdList.Add(objId);
                    }
                });
                iTotal = filteredObjIdList.Count;
                filteredObjIdList.ForEach(objId =>
                {
                    FeatureAttributesDic.Keys.ToList().ForEach(featureName => 
                    {
                        // Records are matched on the handle string that LoadData stored. The
                        // result is null when the object is not among this feature's listed
                        // objects.
                        object att = FeatureAttributesDic[featureName].Where(attItem => ((IDictionary<string, object>)attItem)[ArcGISCommand.TableHeaderFixed.EntityHandle.ToString()].ToString() == trans.GetObject(objId, OpenMode.ForRead).Handle.ToString()).FirstOrDefault();
                        object attDyncObj = new ExpandoObject();
                        if (att != null)
                        {
                            string szSubtypeField = ArcGISCommand.ArcGISInfoDic[CadDocument.FullPath].WebFeatureLayers[featureName].SubtypeField;
                            string szCurSubtypeValue;
                            if (string.IsNullOrEmpty(szSubtypeField))
                            {
                                attDic[featureName][featureName].Add(att);
                            }
                            else
                            {
                                // The subtype field's value decides the bucket. Its display value
                                // becomes the tree child name. A record without the field, such as
                                // one holding only handle and type, has no subtype.
                                szCurSubtypeValue = ((IDictionary<string, object>)att).TryGetValue(szSubtypeField, out object objSubtypeValue) ? objSubtypeValue.ToString() : "";
                                // An empty or single-space subtype value sends the record to the
                                // default bucket.
                                if (string.IsNullOrEmpty(szCurSubtypeValue) || szCurSubtypeValue == " ")
                                {
                                    attDic[featureName][featureName].Add(att);
                                }
                                else
                                {
                                    if (!attDic[featureName].Keys.Contains(szCurSubtypeValue))
                                    {
                                        attDic[featureName].Add(szCurSubtypeValue, new List<object> { att });
                                    }
                                    else
                                    {
                                        attDic[featureName][szCurSubtypeValue].Add(att);
                                    }
                                }
                            }
                            // The return ends only this feature's iteration. The same object is
                            // still checked against the remaining features.
                            return;
                        }
                        else
                        {
                            // Unlisted entities are taken up by every feature whose name appears
                            // anywhere in the entity's layer name, since the match is a substring
                            // test.
                            Entity entity = trans.GetObject(objId, OpenMode.ForRead) as Entity;
                            if (entity != null)
                            {
                                string layerName = entity.Layer;
                                if (layerName.Contains(featureName))
                                {
                                    string szCurSubTypeValue = "";
                                    // The synthesized record copies the key set of the feature's
                                    // first record. A feature with no records gives only the fixed
                                    // fields set below.
                                    string szFeatureNameAlias = string.Format("ESRI_{0}", featureName);
                                    ((IDictionary<string, object>)(FeatureAttributesDic[featureName].FirstOrDefault() ?? new ExpandoObject())).Keys.ToList().ForEach(propName =>
                                    {
                                        ((IDictionary<string, object>)attDyncObj).Add(propName, "");
                                    });
                                    ((IDictionary<string, object>)attDyncObj)[ArcGISCommand.TableHeaderFixed.EntityHandle.ToString()] = entity.Handle;
                                    ((IDictionary<string, object>)attDyncObj)[ArcGISCommand.TableHeaderFixed.EntityType.ToString()] = entity.GetRXClass().DxfName;
                                    ((IDictionary<string, object>)attDyncObj)["FID"] = "0";
                                    // "Layer" is set when present. Otherwise a lowercase "layer"
                                    // is set if present. With neither, the record has no layer
                                    // field.
                                    if (!((IDictionary<string, object>)attDyncObj).Keys.Contains("Layer"))
                                    {
                                        if (((IDictionary<string, object>)attDyncObj).Keys.Contains("layer"))
                                        {
                                            ((IDictionary<string, object>)attDyncObj)["layer"] = layerName;
                                        }
                                    }
                                    else
                                    {
                                        ((IDictionary<string, object>)attDyncObj)["Layer"] = layerName;
                                    }
                                    // The subtype is the layer name with "ESRI_<feature>" removed
                                    // and then its first underscore removed. For example, layer
                                    // "ESRI_Roads_Main" with feature "Roads" gives "_Main", then
                                    // "Main", which also fills Name or name.
                                    szCurSubTypeValue = layerName.Replace(szFeatureNameAlias, "");
                                    if (!string.IsNullOrEmpty(szCurSubTypeValue))
                                    {
                                        int iUnderscore = szCurSubTypeValue.IndexOf("_");
                                        if (iUnderscore >= 0)
                                        {
                                            szCurSubTypeValue = szCurSubTypeValue.Remove(iUnderscore, 1);
                                        }
                                        if (((IDictionary<string, object>)attDyncObj).Keys.Contains("Name"))
                                        {
                                            ((IDictionary<string, object>)attDyncObj)["Name"] = szCurSubTypeValue;
                                        }
                                        else
                                        {
                                            if (((IDictionary<string, object>)attDyncObj).Keys.Contains("name"))
                                            {
                                                ((IDictionary<string, object>)attDyncObj)["name"] = szCurSubTypeValue;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A layer name equal to "ESRI_<feature>" leaves nothing,
                                        // so the record goes to the default bucket.
                                        szCurSubTypeValue = featureName;
                                    }
                                    if (!attDic[featureName].Keys.Contains(szCurSubTypeValue))
                                    {
                                        attDic[featureName].Add(szCurSubTypeValue, new List<object> { attDyncObj });
                                    }
                                    else
                                    {
                                        attDic[featureName][szCurSubTypeValue].Add(attDyncObj);
                                    }
                                }
                            }
                            return;
                        }
                    });

                });
            }
            // Removes an empty default bucket, then any feature left without buckets. A feature
            // that holds only subtype buckets stays in the tree.
            FeatureAttributesDic.Keys.ToList().ForEach(featureName =>
            {
                if (attDic[featureName][featureName].Count == 0)
                {
                    attDic[featureName].Remove(featureName);
                }
                if (attDic[featureName].Count == 0)
                {
                    attDic.Remove(featureName);
                }
            });
            FeatureAttributesDic.Clear();
            FeatureAttributesDic = null;
            // From here on the tree and the selection handler read only AttributesDic.
            AttributesDic = attDic;
            AttributesDic.Keys.ToList().ForEach(key =>
            {
                TreeViewItem item = new TreeViewItem();
                item.Header = key;
                List<string> subKeyList = AttributesDic[key].Keys.ToList();
                // The default bucket is not shown as a child. Its records appear only when the
                // feature node itself is selected.
                subKeyList.Remove(key);
                item.ItemsSource = subKeyList;
                tView_treeView.Items.Add(item);
            });
            // Gives keyboard focus to the first feature node, if there is one.
            if (tView_treeView.Items.Count != 0)
            {
                (tView_treeView.Items[0] as TreeViewItem).Focus();
            }

        }
    }
}
