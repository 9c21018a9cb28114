/*
 * Tests XrHelperClass against a map control that holds three empty shapefile layers made by
 * TestData. They check that layer, label and field names fill list and combo boxes, and that a
 * field set and an attribute row are copied. Each test builds its own map in a new temp folder
 * through NewMap.
 */
using System.Linq;
using System.Windows.Forms;
using XrMapLib;
using Xunit;

namespace GardaLia.Tests
{
    public class XrHelperClassTests
    {
        // towns (point), roads (polyline Z) and parcels (polygon M), added in that order: parcels on top.
        static AxXrMapLib.AxXr NewMap()
        {
            string dir = TestData.NewFolder();
            AxXrMapLib.AxXr xr = new AxXrMapLib.AxXr();
            xr.Layers.AddShapeMapLayer("towns", TestData.Shapefile(dir, "towns", 1, "NAME C 20 0", "POP N 10 0", "AREA N 12 3", "RATIO F 8 2"));
            xr.Layers.AddShapeMapLayer("roads", TestData.Shapefile(dir, "roads", 13));
            xr.Layers.AddShapeMapLayer("parcels", TestData.Shapefile(dir, "parcels", 25));
            return xr;
        }

        [Fact]
        public void FillsLayerNamesTopFirstOrOfTheShapeTypesAskedFor()
        {
            AxXrMapLib.AxXr xr = NewMap();
            ListBox lb = new ListBox();
            XrHelperClass.FillLayerName(xr, lb);
            Assert.Equal(new[] { "parcels", "roads", "towns" }, lb.Items.Cast<string>());
            ComboBox cb = new ComboBox();
            XrHelperClass.FillLayerName(xr, cb);
            Assert.Equal(new[] { "parcels", "roads", "towns" }, cb.Items.Cast<string>());

            ComboBox points = new ComboBox();
            // The three flags pick point, line and polygon layers, as the towns-only result shows.
            XrHelperClass.FillLayerName(xr, points, true, false, false);
            Assert.Equal(new[] { "towns" }, points.Items.Cast<string>());
            ComboBox lines = new ComboBox();
            // With shape-type flags the expected order is the order the layers were added, not top
            // first as in the unfiltered calls.
            XrHelperClass.FillLayerName(xr, lines, false, true, true);
            Assert.Equal(new[] { "roads", "parcels" }, lines.Items.Cast<string>());
        }

        [Fact]
        public void FillsLabelsAndFieldNames()
        {
            AxXrMapLib.AxXr xr = NewMap();
            xr.Labels.AddLabel("towns", "[NAME]");
            xr.Labels.AddLabel("roads", "[REF]");
            // The second towns label comes after one on roads, so the list must filter by layer
            // and keep the order of adding.
            xr.Labels.AddLabel("towns", "[POP]");
            ListBox labels = new ListBox();
            XrHelperClass.FillLabelList(xr, "towns", labels);
            Assert.Equal(new[] { "[NAME]", "[POP]" }, labels.Items.Cast<string>());

            ComboBox fields = new ComboBox();
            Assert.True(XrHelperClass.FillFieldName(xr, "towns", fields, false));
            Assert.Equal(new[] { "NAME", "POP", "AREA", "RATIO" }, fields.Items.Cast<string>());
            // Passing true drops NAME, the only character field, leaving the numeric ones.
            Assert.True(XrHelperClass.FillFieldName(xr, "towns", fields, true));
            Assert.Equal(new[] { "POP", "AREA", "RATIO" }, fields.Items.Cast<string>());
            // An unknown layer returns false and empties the box, which still held three fields
            // before.
            Assert.False(XrHelperClass.FillFieldName(xr, "rivers", fields, false));
            Assert.Empty(fields.Items);
        }

        [Fact]
        public void CopiesAFieldSetAndAnAttributeRow()
        {
            FieldSet fs = NewMap().Layers.GetLayerAsShapeMap("towns").AttributeTable.FieldSet;
            FieldSet copy = (FieldSet)XrHelperClass.GetFieldSetDefine(fs);
            // The first 11 characters of each type's text are cut off so only the trailing kind is
            // compared. C maps to String, N with 0 decimals to Long, and N with 3 decimals or F to
            // Double.
            Assert.Equal(new[] { "NAME String 20 0", "POP Long 10 0", "AREA Double 12 3", "RATIO Double 8 2" },
                Enumerable.Range(0, copy.FieldCount).Select(i => copy.GetFieldName(i) + " " + copy.GetFieldType(i).ToString().Substring(11) + " " + copy.GetFieldWidth(i) + " " + copy.GetFieldDecimal(i)));

            ValueListClass row = new ValueListClass();
            foreach (string value in new[] { "Oslo", "709037", "454.03", "0.5" })
                row.AddValueByString(value);
            // Values given as strings must read back unchanged, text and numbers alike.
            IAttributeRow rowCopy = (IAttributeRow)XrHelperClass.GetAttributeValueList(row, fs);
            Assert.Equal(new[] { "Oslo", "709037", "454.03", "0.5" }, Enumerable.Range(0, 4).Select(rowCopy.GetValueAsString));
        }
    }
}
