/*
 * Static helpers that copy data from an AxXr map control into WinForms list and combo boxes (layer
 * names, label expressions, field names), and that build a value list or a field definition from
 * an existing field set. Each method reads the control's layers, its labels, or a layer's
 * attribute table by index, and keeps no state between calls. Most fill methods clear the box and
 * wrap the changes in BeginUpdate/EndUpdate. The filtered ComboBox overload does neither and only
 * appends.
 */
using System.Windows.Forms;
using XrMapLib;
using Microsoft.Win32;

namespace GardaLia
{
    class XrHelperClass
    {
        /// <summary>
        /// Lists layers from the highest index down, so with three layers the box shows index 2,
        /// then 1, then 0; existing items are removed first.
        /// </summary>
        public static void FillLayerName(AxXrMapLib.AxXr Xr, ListBox lb)
        {
            lb.BeginUpdate();
            lb.Items.Clear();
            int iLyrCount = Xr.Layers.Count;
            for (int i = iLyrCount - 1; i >= 0; i--) // 从上到下，从后往前
                lb.Items.Add(Xr.Layers.GetLayerName(i));
            lb.EndUpdate();
        }

        /// <summary>
        /// Reads one value per field of fs, each converted to its string form, so the list holds
        /// exactly fs.FieldCount values in field order; row must have at least that many fields.
        /// </summary>
        public static ValueList GetAttributeValueList(IAttributeRow row, FieldSet fs)
        {
            ValueList vl = new ValueListClass();
            int iFieldCount = fs.FieldCount;
            for (int i = 0; i < iFieldCount; i++)
            {
                string strValue = row.GetValueAsString(i); // 都当做字符串
                vl.AddValueByString(strValue);
            }
            return vl;
        }
        /// <summary>
        /// Copies each field's name, width and decimals into a new definition. Double and Float
        /// become float fields, and Long, Short and Char become integer fields. Any other type is
        /// skipped, so the result can have fewer fields than fs.
        /// </summary>
        public static FieldSetDefine GetFieldSetDefine(FieldSet fs)
        {
            FieldSetDefine fsd = new FieldSetDefineClass();
            int iFieldCount = fs.FieldCount;
            for (int i = 0; i < iFieldCount; i++)
            {
                string strName = fs.GetFieldName(i);
                XrFieldTypeEnum iType = fs.GetFieldType(i);
                int iWidth = fs.GetFieldWidth(i);
                int iDecimal = fs.GetFieldDecimal(i);

                if (iType == XrFieldTypeEnum.XrFieldTypeString)
                    fsd.AddStringField(strName, iWidth);
                else if (iType == XrFieldTypeEnum.XrFieldTypeDouble ||
                    iType == XrFieldTypeEnum.XrFieldTypeFloat)
                    fsd.AddFloatField(strName, iWidth, iDecimal);
                else if (iType == XrFieldTypeEnum.XrFieldTypeLong ||
                    iType == XrFieldTypeEnum.XrFieldTypeShort ||
                    iType == XrFieldTypeEnum.XrFieldTypeChar)
                    fsd.AddIntegerField(strName, iWidth);
            }
            return fsd;
        }

        /// <summary>
        /// 在ComboBox 中填充矢量图层的名称。
        /// </summary>
        public static void FillLayerName(AxXrMapLib.AxXr Xr, ComboBox cb,
            bool bPointType, bool bPolylineType, bool bPolygonType)
        {
            // Appends in index order without clearing, and skips layers that are not returned as
            // shape maps; with all three flags false nothing is added.
            int iLyrCount = Xr.Layers.Count;
            for (int i = 0; i < iLyrCount; i++)
            {
                string strLyr = Xr.Layers.GetLayerName(i);
                ShapeMapLayer lyr = Xr.Layers.GetLayerAsShapeMap(strLyr);
                if (lyr == null)
                    continue;
                if ((bPointType && lyr.ShapeType == XrShapeTypeEnum.XrShapeTypePoint) ||
                    (bPolylineType && lyr.ShapeType == XrShapeTypeEnum.XrShapeTypeLine) ||
                    (bPolygonType && lyr.ShapeType == XrShapeTypeEnum.XrShapeTypePolygon))
                    cb.Items.Add(strLyr);
            }
        }

        public static void FillLayerName(AxXrMapLib.AxXr Xr, ComboBox cb)
        {
            cb.BeginUpdate();
            cb.Items.Clear();
            int iLyrCount = Xr.Layers.Count;
            for (int i = iLyrCount - 1; i >= 0; i--)
                cb.Items.Add(Xr.Layers.GetLayerName(i));

            cb.EndUpdate();
        }
        public static void FillLabelList(AxXrMapLib.AxXr Xr, string LayerName, ListBox lb)
        {
            lb.BeginUpdate();
            lb.Items.Clear();
            // Walks the named layer's labels until NextIterator returns null.
            LabelIterator it = Xr.Labels.ResetIterator(LayerName);
            XrMapLib.Label label = null;
            while ((label = Xr.Labels.NextIterator(it)) != null)
                lb.Items.Add(label.ExpressionString);
            lb.EndUpdate();
        }
        public static bool FillFieldName(AxXrMapLib.AxXr Xr, string LayerName, ComboBox cb, bool bOnlyNumber)
        {
            cb.BeginUpdate();
            cb.Items.Clear();
            // For a missing or non-shape layer, the box stays empty, EndUpdate still runs so
            // drawing is not left suspended, and false is returned.
            ShapeMapLayer lyr = Xr.Layers.GetLayerAsShapeMap(LayerName);
            if (lyr == null)
            {
                cb.EndUpdate();
                return false;
            }
            AttributeTable attributeTable = lyr.AttributeTable;
            int iFieldCount = attributeTable.FieldSet.FieldCount;
            for (int i = 0; i < iFieldCount; i++)
            {
                if (bOnlyNumber)
                {
                    // Any type other than String counts as numeric here, including types that
                    // GetFieldSetDefine skips.
                    if (attributeTable.FieldSet.GetFieldType(i) != XrFieldTypeEnum.XrFieldTypeString) // 数字型
                        cb.Items.Add(attributeTable.FieldSet.GetFieldName(i));
                }
                else
                    cb.Items.Add(attributeTable.FieldSet.GetFieldName(i));
            }
            cb.EndUpdate();
            return true;
        }
    }
}
