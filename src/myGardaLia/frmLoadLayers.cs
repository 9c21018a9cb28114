/*
 * Shows a modal dialog that loads a saved layer definition file into the map control without
 * blocking the UI. Once the dialog is shown, a background thread calls the loader with the map,
 * the file name, the TOC, this form and its list box. The two public delegates append a progress
 * line or rewrite the last one. When the loader returns, LoadDone runs on the UI thread, tells the
 * TOC about each layer and sets the dialog result, which ends the dialog.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using AxXrMapLib;
namespace GardaLia
{
    public class frmLoadLayers : Form
    {
        public delegate void ListBoxAddItemDelegate(string Item);
        public ListBoxAddItemDelegate ListBoxAddItemDelegateFunction;

        void listBoxAddItemDelegateFunction(string Item)
        {
            listBox_.Items.Add(Item);
            // Scrolls so the newest line is in view.
            listBox_.TopIndex = listBox_.Items.Count - 1;
        }

        public delegate void ListBoxUpdateLastItemDelegate(string Item);
        public ListBoxUpdateLastItemDelegate ListBoxUpdateLastItemDelegateFunction;

        void listBoxUpdateLastItemDelegateFunction(string Item)
        {
            // Overwrites the newest line, so at least one line must already be there.
            listBox_.Items[listBox_.Items.Count - 1] = Item;
        }

        internal ListBox listBox_ = new ListBox();
        AxXr Xr_;
        string FileName_;
        TOC toc_;
        bool bLoading_ = true;
        public frmLoadLayers(AxXr Xr, string FileName, TOC toc)
        {
            Xr_ = Xr;
            FileName_ = FileName;
            toc_ = toc;
            ListBoxAddItemDelegateFunction = listBoxAddItemDelegateFunction;
            ListBoxUpdateLastItemDelegateFunction = listBoxUpdateLastItemDelegateFunction;
            Text = "Loading " + FileName;
            StartPosition = FormStartPosition.CenterParent;
            listBox_.Dock = DockStyle.Fill;
            Controls.Add(listBox_);
        }

        // Loads on a worker thread, which reports through Invoke, and closes when the load returns;
        // until then a close is refused, as the worker still reports through this form.
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            Thread loader = new Thread(() =>
            {
                bool bLoaded = new XrLayerDefineIO().LoadFromFile(Xr_, FileName_, this, listBox_, toc_);
                // BeginInvoke queues LoadDone on the UI thread, where the form and the TOC may be
                // touched.
                BeginInvoke(new Action<bool>(LoadDone), bLoaded);
            });
            // A background thread does not keep the process alive if the application exits during
            // a load.
            loader.IsBackground = true;
            loader.Start();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (bLoading_)
            {
                e.Cancel = true;
            }
            base.OnFormClosing(e);
        }

        // Hands the loaded point images on to the TOC, which draws them, and closes.
        void LoadDone(bool bLoaded)
        {
            // This is cleared before DialogResult is set, because setting it closes the form and
            // OnFormClosing would otherwise cancel that close.
            bLoading_ = false;
            for (int i = 0; i < Xr_.Layers.Count; i++)
            {
                toc_.NotifyNodeImageSymbol(Xr_.Layers.GetLayerName(i));
            }
            // True from the loader gives OK and false gives Abort; on a modal form, either value
            // closes it.
            DialogResult = bLoaded ? DialogResult.OK : DialogResult.Abort;
        }
    }
}
