/*
 * Checks that saving and loading a map definition restores the map, and that the context menu
 * removes a layer. The round-trip test sets the background, the scale bar, an image resource, two
 * symbolised layers, a 3D theme, a hidden layer and a styled label, then saves them. It loads the
 * file into a fresh main form through frmLoadLayers and compares every value, the TOC nodes and
 * the progress list. A second save is then checked against the backup file. The other two tests
 * check that a missing file gives Abort and that the first context menu item removes the selected
 * layer.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace GardaLia.Tests
{
    public class LayerDefinitionTests
    {
        [Fact]
        public void SaveThenLoadThroughFrmLoadLayersGivesBackTheMap()
        {
            string dir = TestData.NewFolder();
            string file = Path.Combine(dir, "map.ini");
            using (frmMain saved = new frmMain())
            {
                AxXrMapLib.AxXr xr = saved.Xr_;
                xr.MapBackgoundColor = Color.FromArgb(10, 20, 30);
                xr.ScaleBarVisible = true;
                xr.Resources.AddImageResource("star", TestData.Image(dir, "star", 12, Color.Red));
                // 1 and 5 are the point and polygon values of XrShapeTypeEnum, so towns uses
                // PointSymbol and parcels uses the fill and line symbols.
                xr.Layers.AddShapeMapLayer("towns", TestData.Shapefile(dir, "towns", 1, "NAME C 20 0"));
                xr.Layers.AddShapeMapLayer("parcels", TestData.Shapefile(dir, "parcels", 5, "HEIGHT N 8 2"));
                XrMapLib.ShapeMapLayer towns = xr.Layers.GetLayerAsShapeMap("towns");
                towns.PointSymbol.Size = 9;
                towns.PointSymbol.SetImage("star", xr.Resources);
                XrMapLib.ShapeMapLayer parcels = xr.Layers.GetLayerAsShapeMap("parcels");
                parcels.FillSymbol.Color = 0x00FF00;
                parcels.FillSymbol.Alpha = 128;
                parcels.FillSymbol.Hollow = true;
                parcels.LineSymbol.Color = 0x0000FF;
                parcels.LineSymbol.Width = 3;
                parcels.LineSymbol.Style = XrMapLib.XrLineStyleEnum.XrLineStyleDashDot;
                parcels.LineSymbol.DashPattern = "4 2";
                XrMapLib.MapTheme3D theme = parcels.Set3DTheme();
                theme.HeightFieldName = "HEIGHT";
                theme.HeightWeight = 2.5;
                xr.Layers.GetVisibility("parcels").InnerVisible = false;
                xr.Labels.AddLabel("towns", "[NAME]");
                XrMapLib.Label label = xr.Labels.GetLabel("towns", "[NAME]");
                label.Font.Size = 14;
                label.Font.Bold = true;
                label.Effect.GlowColor = 0xFFFF;
                label.TextBox.RoundingRadius = 5;
                label.Rotate.SpaceBetweenChar = 2;
                label.SmartLabel = false;
                label.Visibility.MaxMapScale = 50000;

                // SaveToFile is expected to report success with true.
                Assert.True(new XrLayerDefineIO().SaveToFile(xr, file));
            }

            using (frmMain loaded = new frmMain())
            {
                loaded.Show();
                frmLoadLayers load = new frmLoadLayers(loaded.Xr_, file, loaded.toc_);
                // The user closes the dialog at once: it stays until the load returns.
                load.Shown += (sender, e) => load.Close();
                // The Close made from Shown is refused while loading, so ShowDialog returns only
                // after LoadDone has set OK.
                Assert.Equal(DialogResult.OK, load.ShowDialog());

                AxXrMapLib.AxXr xr = loaded.Xr_;
                Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), xr.MapBackgoundColor.ToArgb());
                Assert.True(xr.ScaleBarVisible);
                // towns was added first, so it must come back at index 0, the bottom of the
                // drawing order.
                Assert.Equal("towns", xr.Layers.GetLayerName(0));
                Assert.Equal("star", xr.Layers.GetLayerAsShapeMap("towns").PointSymbol.ImageName);
                Assert.Equal(9, xr.Layers.GetLayerAsShapeMap("towns").PointSymbol.Size);
                XrMapLib.ShapeMapLayer parcels = xr.Layers.GetLayerAsShapeMap("parcels");
                Assert.Equal(new object[] { 0x00FF00u, (byte)128, true, 0x0000FFu, 3, XrMapLib.XrLineStyleEnum.XrLineStyleDashDot, "4 2" },
                    new object[] { parcels.FillSymbol.Color, parcels.FillSymbol.Alpha, parcels.FillSymbol.Hollow, parcels.LineSymbol.Color,
                        parcels.LineSymbol.Width, parcels.LineSymbol.Style, parcels.LineSymbol.DashPattern });
                XrMapLib.MapTheme3D theme = (XrMapLib.MapTheme3D)parcels.MapTheme;
                Assert.Equal("HEIGHT", theme.HeightFieldName);
                Assert.Equal(2.5, theme.HeightWeight);
                Assert.False(xr.Layers.GetVisibility("parcels").InnerVisible);
                Assert.True(xr.Layers.GetVisibility("towns").InnerVisible);
                XrMapLib.Label label = xr.Labels.GetLabel("towns", "[NAME]");
                Assert.Equal(new object[] { 14, true, 0xFFFFu, 5, 2, false, 50000.0 },
                    new object[] { label.Font.Size, label.Font.Bold, label.Effect.GlowColor, label.TextBox.RoundingRadius,
                        label.Rotate.SpaceBetweenChar, label.SmartLabel, label.Visibility.MaxMapScale });

                // The TOC lists the top layer first, the reverse of the map's index order, so
                // parcels leads.
                Assert.Equal(new[] { "parcels", "towns" }, loaded.toc_.Nodes.Cast<TreeNode>().Select(n => n.Text));
                // Node 1 is towns, whose only child node is the label, named by its expression.
                Assert.Equal("[NAME]", loaded.toc_.Nodes[1].Nodes[0].Text);
                // The 12-pixel star image reaches the node's tag through NotifyNodeImageSymbol,
                // which LoadDone calls for each layer.
                Assert.Equal(12, ((TOCItemTag)loaded.toc_.Nodes[1].Tag).Bitmap.Width);
                Assert.Equal(4, load.listBox_.Items.Count);
                Assert.All(load.listBox_.Items.Cast<string>(), line => Assert.EndsWith(" - OK", line));

                string first = File.ReadAllText(file);
                // A second save keeps the previous file as file + ".bak", so that backup must hold
                // exactly the text of the first save.
                Assert.True(new XrLayerDefineIO().SaveToFile(xr, file));
                Assert.Equal(first, File.ReadAllText(file + ".bak"));
            }
        }

        [Fact]
        public void LoadingAFileThatIsNotThereFails()
        {
            using (frmMain main = new frmMain())
            {
                main.Show();
                frmLoadLayers load = new frmLoadLayers(main.Xr_, Path.Combine(TestData.NewFolder(), "none.ini"), main.toc_);
                // Nothing closes this dialog, so it ends only when the loader fails on the missing
                // file and LoadDone sets Abort.
                Assert.Equal(DialogResult.Abort, load.ShowDialog());
            }
        }

        [Fact]
        public void RemoveLayerFromTheContextMenuRemovesTheSelectedLayer()
        {
            string dir = TestData.NewFolder();
            using (frmMain main = new frmMain())
            {
                // 1 and 3 are the point and line values of XrShapeTypeEnum.
                main.Xr_.Layers.AddShapeMapLayer("towns", TestData.Shapefile(dir, "towns", 1));
                main.Xr_.Layers.AddShapeMapLayer("roads", TestData.Shapefile(dir, "roads", 3));
                main.toc_.AddLayerItem("towns");
                main.toc_.AddLayerItem("roads");
                main.toc_.SetLayerSelected("towns");

                // Item 0 of the layer context menu is expected to remove the selected layer, here
                // towns, from both the map and the TOC.
                main.layerContextMenu_.Items[0].PerformClick();

                Assert.Null(main.Xr_.Layers.GetLayerAsShapeMap("towns"));
                Assert.Equal(1, main.Xr_.Layers.Count);
                Assert.Equal(new[] { "roads" }, main.toc_.Nodes.Cast<TreeNode>().Select(n => n.Text));
            }
        }
    }
}
