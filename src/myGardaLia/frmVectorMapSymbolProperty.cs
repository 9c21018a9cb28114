/*
 * Edits the symbol of the shape-map layer that Xr_.Layers returns by name. A PropertyGrid shows
 * the layer object, and a drop-down lists an empty entry followed by every image resource name.
 * Choosing an entry sets the layer's point-symbol image, tells toc_ that the layer's node image
 * changed, and refreshes the grid. Closing the form refreshes both toc_ and Xr_. IsValid is false
 * when the layer lookup returned null.
 */
using System;
using System.Windows.Forms;
using AxXrMapLib;
namespace GardaLia
{
    public class frmVectorMapSymbolProperty : Form
    {
        AxXr Xr_;
        string LayerName_;
        TOC toc_;
        XrMapLib.ShapeMapLayer ML_;
        PropertyGrid grid_ = new PropertyGrid();
        internal ComboBox cboPointImage_ = new ComboBox();
        public frmVectorMapSymbolProperty(AxXr Xr, string LayerName, TOC toc)
        {
            Xr_ = Xr;
            LayerName_ = LayerName;
            toc_ = toc;
            ML_ = Xr.Layers.GetLayerAsShapeMap(LayerName);
            Text = "Symbol - " + LayerName;
            StartPosition = FormStartPosition.CenterParent;
            grid_.Dock = DockStyle.Fill;
            grid_.SelectedObject = ML_;
            // The point image is one of the map's image resources, or none.
            cboPointImage_.Dock = DockStyle.Top;
            cboPointImage_.DropDownStyle = ComboBoxStyle.DropDownList;
            cboPointImage_.Items.Add("");
            XrMapLib.ResourceIterator rIT = Xr.Resources.ResetIterator();
            while (Xr.Resources.NextIteratorForImage(rIT))
            {
                cboPointImage_.Items.Add(rIT.ResourceName);
            }
            if (ML_ != null)
            {
                // This runs before the handler is attached, so setting the initial selection does
                // not call SetImage. If ImageName is not in the list, nothing is selected.
                cboPointImage_.SelectedItem = ML_.PointSymbol.ImageName;
            }
            cboPointImage_.SelectedIndexChanged += cboPointImage_SelectedIndexChanged;
            Label lblPointImage = new Label();
            lblPointImage.Text = "Point image:";
            lblPointImage.Dock = DockStyle.Top;
            // Top-docked controls stack in reverse order of adding, so the label sits above the
            // combo box and the grid fills the rest.
            Controls.Add(grid_);
            Controls.Add(cboPointImage_);
            Controls.Add(lblPointImage);
        }

        public bool IsValid
        {
            get { return ML_ != null; }
        }

        void cboPointImage_SelectedIndexChanged(object sender, EventArgs e)
        {
            ML_.PointSymbol.SetImage((string)cboPointImage_.SelectedItem, Xr_.Resources);
            toc_.NotifyNodeImageSymbol(LayerName_);
            // The grid does not track changes made through PointSymbol on its own, so it is
            // refreshed to show the new values.
            grid_.Refresh();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            toc_.Refresh();
            Xr_.Refresh();
        }
    }
}
