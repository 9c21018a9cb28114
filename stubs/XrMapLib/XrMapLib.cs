// Stand-in for the Xr map ActiveX control (XrMapLib / AxXrMapLib), which cannot be had here.
// A plain map engine: it keeps the map's state (layers read from shapefile headers, labels,
// image resources, symbols) with only the members GardaLia calls, and renders no map.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;

namespace AxXrMapLib
{
    public class AxXr : System.Windows.Forms.Control
    {
        public AxXr()
        {
            Labels = new XrMapLib.Labels();
            Layers = new XrMapLib.Layers(Labels);
            Resources = new XrMapLib.Resources();
            MapBackgoundColor = Color.White;
        }

        public XrMapLib.Layers Layers { get; private set; }
        public XrMapLib.Labels Labels { get; private set; }
        public XrMapLib.Resources Resources { get; private set; }

        // The control paints itself in the background colour and draws no map.
        public Color MapBackgoundColor
        {
            get { return BackColor; }
            set { BackColor = value; }
        }

        public bool ScaleBarVisible { get; set; }

        // Layers are read when they are added: there is nothing to wait for.
        public void WaitForAllConnections() { }

        // No map is drawn: there is nothing to stop.
        public void StopMapDrawing() { }
    }
}

namespace XrMapLib
{
    public enum XrShapeTypeEnum
    {
        XrShapeTypePoint = 1,
        XrShapeTypeLine = 3,
        XrShapeTypePolygon = 5
    }

    public enum XrLineStyleEnum { XrLineStyleSolid, XrLineStyleDot, XrLineStyleDash, XrLineStyleDashDot, XrLineStyleDashDotDot }

    // 0, the default, is a layer with no theme.
    public enum XrShapeMapThemeTypeEnum { xrStdork3DTheme = 1 }

    public enum XrFieldTypeEnum { XrFieldTypeString, XrFieldTypeDouble, XrFieldTypeFloat, XrFieldTypeLong, XrFieldTypeShort, XrFieldTypeChar }

    // The map's layers in drawing order: index 0 at the bottom, Count - 1 on top.
    public class Layers
    {
        readonly List<ShapeMapLayer> layers_ = new List<ShapeMapLayer>();
        readonly Labels labels_;

        internal Layers(Labels labels)
        {
            labels_ = labels;
        }

        public int Count { get { return layers_.Count; } }

        public string GetLayerName(int index) { return layers_[index].Name; }

        public ShapeMapLayer GetLayerAsShapeMap(string layerName) { return layers_.Find(l => l.Name == layerName); }

        public string GetConnectionString(string layerName) { return GetLayerAsShapeMap(layerName).Connection; }

        public Visiblility GetVisibility(string layerName) { return GetLayerAsShapeMap(layerName).Visibility; }

        // The connection is the path of an ESRI shapefile; one that is not there throws.
        public void AddShapeMapLayer(string layerName, string connection)
        {
            bool reference = layers_.Exists(l => l.Connection == connection);
            layers_.Add(new ShapeMapLayer(layerName, connection, reference));
        }

        // Puts the layer directly above the target (below it when asked).
        public void MoveLayer(string layerName, string targetLayerName, bool below)
        {
            ShapeMapLayer layer = GetLayerAsShapeMap(layerName);
            layers_.Remove(layer);
            layers_.Insert(layers_.IndexOf(GetLayerAsShapeMap(targetLayerName)) + (below ? 0 : 1), layer);
        }

        public void RemoveLayer(string layerName)
        {
            layers_.Remove(GetLayerAsShapeMap(layerName));
            labels_.RemoveAll(layerName);
        }

        public void RemoveAllLayer()
        {
            layers_.Clear();
            labels_.RemoveAll(null);
        }
    }

    public class ShapeMapLayer
    {
        readonly bool reference_;

        internal ShapeMapLayer(string layerName, string connection, bool reference)
        {
            Name = layerName;
            Connection = connection;
            reference_ = reference;
            // The .shp header holds the shape type at byte 32; the Z and M kinds end in the same digit.
            using (BinaryReader shp = new BinaryReader(File.OpenRead(connection)))
            {
                shp.BaseStream.Position = 32;
                ShapeType = (XrShapeTypeEnum)(shp.ReadInt32() % 10);
            }
            AttributeTable = new AttributeTable(Path.ChangeExtension(connection, ".dbf"));
        }

        internal string Name { get; private set; }
        internal string Connection { get; private set; }
        internal Visiblility Visibility { get; } = new Visiblility();

        public FillSymbol FillSymbol { get; } = new FillSymbol();
        public LineSymbol LineSymbol { get; } = new LineSymbol();
        public PointSymbol PointSymbol { get; } = new PointSymbol();
        public XrShapeTypeEnum ShapeType { get; private set; }
        public AttributeTable AttributeTable { get; private set; }
        public XrShapeMapThemeTypeEnum MapThemeType { get; private set; }
        public object MapTheme { get; private set; }

        public bool IsReference() { return reference_; }

        public MapTheme3D Set3DTheme()
        {
            MapTheme3D theme = new MapTheme3D();
            MapThemeType = XrShapeMapThemeTypeEnum.xrStdork3DTheme;
            MapTheme = theme;
            return theme;
        }
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class FillSymbol
    {
        public byte Alpha { get; set; } = 255;
        public uint Color { get; set; } = 0xC0C0C0;
        public bool Hollow { get; set; }
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class LineSymbol
    {
        public byte Alpha { get; set; } = 255;
        public uint Color { get; set; }
        public int Width { get; set; } = 1;
        public bool RoundingEnd { get; set; }
        public XrLineStyleEnum Style { get; set; }
        public string DashPattern { get; set; } = "";
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class PointSymbol
    {
        public int Size { get; set; } = 6;
        public string ImageName { get; private set; } = "";

        public void SetImage(string imageName, Resources resources) { ImageName = imageName; }
    }

    public class MapTheme3D
    {
        public string HeightFieldName { get; set; } = "";
        public double HeightWeight { get; set; }
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class Visiblility
    {
        public bool InnerVisible { get; set; } = true;
        public bool UseMapScale { get; set; }
        public double MaxMapScale { get; set; }
        public double MinMapScale { get; set; }
    }

    public class AttributeTable
    {
        // Reads the fields from the .dbf header: 32-byte descriptors from byte 32 up to 0x0D.
        internal AttributeTable(string dbfPath)
        {
            FieldSetDefineClass fields = new FieldSetDefineClass();
            using (BinaryReader dbf = new BinaryReader(File.OpenRead(dbfPath)))
            {
                dbf.BaseStream.Position = 32;
                byte[] d;
                while ((d = dbf.ReadBytes(32)).Length == 32 && d[0] != 0x0D)
                {
                    string name = Encoding.ASCII.GetString(d, 0, 11).Split('\0')[0];
                    char type = (char)d[11];
                    if (type != 'N' && type != 'F')
                        fields.AddStringField(name, d[16]);
                    else if (type == 'F' || d[17] > 0)
                        fields.AddFloatField(name, d[16], d[17]);
                    else
                        fields.AddIntegerField(name, d[16]);
                }
            }
            FieldSet = fields;
        }

        public FieldSet FieldSet { get; private set; }
    }

    public interface FieldSet
    {
        int FieldCount { get; }
        string GetFieldName(int index);
        XrFieldTypeEnum GetFieldType(int index);
        int GetFieldWidth(int index);
        int GetFieldDecimal(int index);
    }

    public interface FieldSetDefine
    {
        void AddStringField(string name, int width);
        void AddFloatField(string name, int width, int decimals);
        void AddIntegerField(string name, int width);
    }

    // Keeps the fields it is given, and can be read as a FieldSet.
    public class FieldSetDefineClass : FieldSetDefine, FieldSet
    {
        readonly List<Tuple<string, XrFieldTypeEnum, int, int>> fields_ = new List<Tuple<string, XrFieldTypeEnum, int, int>>();

        public void AddStringField(string name, int width) { fields_.Add(Tuple.Create(name, XrFieldTypeEnum.XrFieldTypeString, width, 0)); }
        public void AddFloatField(string name, int width, int decimals) { fields_.Add(Tuple.Create(name, XrFieldTypeEnum.XrFieldTypeDouble, width, decimals)); }
        public void AddIntegerField(string name, int width) { fields_.Add(Tuple.Create(name, XrFieldTypeEnum.XrFieldTypeLong, width, 0)); }

        public int FieldCount { get { return fields_.Count; } }
        public string GetFieldName(int index) { return fields_[index].Item1; }
        public XrFieldTypeEnum GetFieldType(int index) { return fields_[index].Item2; }
        public int GetFieldWidth(int index) { return fields_[index].Item3; }
        public int GetFieldDecimal(int index) { return fields_[index].Item4; }
    }

    public interface IAttributeRow
    {
        string GetValueAsString(int index);
    }

    public interface ValueList
    {
        void AddValueByString(string value);
    }

    // Keeps its values, and can be read as an IAttributeRow.
    public class ValueListClass : ValueList, IAttributeRow
    {
        readonly List<string> values_ = new List<string>();

        public void AddValueByString(string value) { values_.Add(value); }
        public string GetValueAsString(int index) { return values_[index]; }
    }

    // Each layer's labels, in the order added.
    public class Labels
    {
        readonly List<Label> labels_ = new List<Label>();

        public LabelIterator ResetIterator(string layerName) { return new LabelIterator(labels_.FindAll(l => l.LayerName == layerName)); }

        // The next label, or null at the end.
        public Label NextIterator(LabelIterator it) { return it.Pending.Count > 0 ? it.Pending.Dequeue() : null; }

        public void AddLabel(string layerName, string expressionString) { labels_.Add(new Label(layerName, expressionString)); }

        public Label GetLabel(string layerName, string expressionString)
        {
            return labels_.Find(l => l.LayerName == layerName && l.ExpressionString == expressionString);
        }

        // Removes the labels of a layer, or all labels when it is null.
        internal void RemoveAll(string layerName) { labels_.RemoveAll(l => layerName == null || l.LayerName == layerName); }
    }

    public class LabelIterator
    {
        internal readonly Queue<Label> Pending;

        internal LabelIterator(List<Label> labels) { Pending = new Queue<Label>(labels); }
    }

    public class Label
    {
        internal Label(string layerName, string expressionString)
        {
            LayerName = layerName;
            ExpressionString = expressionString;
        }

        internal string LayerName { get; private set; }
        public string ExpressionString { get; private set; }
        public LabelFont Font { get; } = new LabelFont();
        public LabelEffect Effect { get; } = new LabelEffect();
        public LabelOffset Offset { get; } = new LabelOffset();
        public LabelTextBox TextBox { get; } = new LabelTextBox();
        public LabelRotate Rotate { get; } = new LabelRotate();
        public bool SmartLabel { get; set; } = true;
        public Visiblility Visibility { get; } = new Visiblility();
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class LabelFont
    {
        public string Name { get; set; } = "Arial";
        public int Size { get; set; } = 10;
        public bool Bold { get; set; }
        public bool Underline { get; set; }
        public bool Italic { get; set; }
        public uint Color { get; set; }
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class LabelEffect
    {
        public bool Enable { get; set; }
        public uint GlowColor { get; set; }
        public bool GlowEnable { get; set; }
        public uint OutlineColor { get; set; }
        public bool OutlineEnable { get; set; }
        public uint ShadowColor { get; set; }
        public bool ShadowEnable { get; set; }
        public int GlowRange { get; set; }
        public int OutlineWidth { get; set; }
        public int ShadowDepth { get; set; }
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class LabelOffset
    {
        public int YPixelUnit { get; set; }
        public int XPixelUnit { get; set; }
        public int HeightUnit { get; set; }
        public int WidthUnit { get; set; }
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class LabelTextBox
    {
        public uint LineColor { get; set; }
        public uint FillColor { get; set; }
        public uint ShadowColor { get; set; }
        public int MarginX { get; set; }
        public int MarginY { get; set; }
        public int LineWidth { get; set; }
        public int ShadowDepth { get; set; }
        public int RoundingRadius { get; set; }
        public int OffsetY { get; set; }
        public int OffsetX { get; set; }
        public bool ShadowEnable { get; set; }
        public bool Enable { get; set; }
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class LabelRotate
    {
        public bool Repeat { get; set; }
        public bool Enable { get; set; }
        public int SpaceBetweenWord { get; set; }
        public int SpaceBetweenChar { get; set; }
    }

    // The map's named image resources (name and file path), in the order added.
    public class Resources
    {
        readonly List<KeyValuePair<string, string>> images_ = new List<KeyValuePair<string, string>>();

        public ResourceIterator ResetIterator() { return new ResourceIterator(images_, -1); }

        public bool NextIteratorForImage(ResourceIterator it) { return ++it.Index < images_.Count; }

        public void AddImageResource(string name, string path) { images_.Add(new KeyValuePair<string, string>(name, path)); }

        // An iterator standing on that resource, or null.
        public ResourceIterator GetResource(string name)
        {
            int index = images_.FindIndex(r => r.Key == name);
            return index < 0 ? null : new ResourceIterator(images_, index);
        }
    }

    public class ResourceIterator
    {
        readonly List<KeyValuePair<string, string>> images_;
        internal int Index;

        internal ResourceIterator(List<KeyValuePair<string, string>> images, int index)
        {
            images_ = images;
            Index = index;
        }

        public string ResourceName { get { return images_[Index].Key; } }
        public string ConnectionString { get { return images_[Index].Value; } }
    }
}
