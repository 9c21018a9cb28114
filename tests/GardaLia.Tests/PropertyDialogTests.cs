/*
 * Checks the symbol and label property dialogs against the main form's map and TOC without showing
 * them. Picking a point image in the symbol dialog is expected to set the layer's PointSymbol
 * image and put that bitmap in the TOC node's tag, while picking the empty entry clears the tag.
 * Each dialog reports itself valid only for a layer, or a layer and label expression, that the map
 * holds.
 */
using System.Drawing;
using Xunit;

namespace GardaLia.Tests
{
    public class PropertyDialogTests
    {
        [Fact]
        public void ChoosingAPointImageInTheSymbolDialogGivesTheTOCNodeThatImage()
        {
            string dir = TestData.NewFolder();
            using (frmMain main = new frmMain())
            {
                main.Xr_.Resources.AddImageResource("star", TestData.Image(dir, "star", 12, Color.Red));
                main.Xr_.Layers.AddShapeMapLayer("towns", TestData.Shapefile(dir, "towns", 1));
                main.toc_.AddLayerItem("towns");
                frmVectorMapSymbolProperty dlg = new frmVectorMapSymbolProperty(main.Xr_, "towns", main.toc_);

                // Setting SelectedItem alone must apply the image and notify the TOC at once.
                dlg.cboPointImage_.SelectedItem = "star";
                Assert.Equal("star", main.Xr_.Layers.GetLayerAsShapeMap("towns").PointSymbol.ImageName);
                Assert.Equal(12, ((TOCItemTag)main.toc_.Nodes[0].Tag).Bitmap.Width);

                dlg.cboPointImage_.SelectedItem = "";
                Assert.Null(main.toc_.Nodes[0].Tag);
            }
        }

        [Fact]
        public void DialogsAreValidOnlyForWhatTheMapHas()
        {
            string dir = TestData.NewFolder();
            using (frmMain main = new frmMain())
            {
                main.Xr_.Layers.AddShapeMapLayer("towns", TestData.Shapefile(dir, "towns", 1));
                main.Xr_.Labels.AddLabel("towns", "[NAME]");

                Assert.True(new frmVectorMapSymbolProperty(main.Xr_, "towns", main.toc_).IsValid);
                Assert.False(new frmVectorMapSymbolProperty(main.Xr_, "roads", main.toc_).IsValid);
                Assert.True(new frmLabelProperty(main.Xr_, "towns", "[NAME]").IsValid());
                // [POP] was never added as a label, so the dialog is invalid even though the towns
                // layer exists.
                Assert.False(new frmLabelProperty(main.Xr_, "towns", "[POP]").IsValid());
                Assert.False(new frmLabelProperty(main.Xr_, "roads", "[NAME]").IsValid());
            }
        }
    }
}
