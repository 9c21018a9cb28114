/*
 * Saves a map control's settings to an INI-style text file and rebuilds them from that file, using
 * the Windows profile-string functions for every read and write. SaveToFile writes a Config
 * section and then numbered sections IMAGE0.., LAYER0.. and LABEL0... It writes images first, then
 * layers, then the labels for each layer. LoadFromFile reads those sections back in the same
 * order, so images exist before a layer's point symbol names one and layers exist before their
 * labels attach. Each numbered series ends at the first index whose key section is missing, so
 * indices must stay contiguous. Loading reports progress through delegates on a form and a TOC
 * control.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using AxXrMapLib;
namespace GardaLia
{
  /// <summary>
  /// Holds no state between calls; every method works only through its arguments and the static
  /// kernel32 imports.
  /// </summary>
  class XrLayerDefineIO
{
        /// <summary>
        /// Copies the value of a key in a section into lpReturnedString, or copies lpDefault when
        /// the key or section is missing, and returns the number of characters copied. Values
        /// longer than nSize minus one characters are truncated. Callers here ignore the return
        /// value and test the builder's Length instead.
        /// </summary>
        [DllImport("kernel32")]
        public static extern int GetPrivateProfileString(
            string lpAppName,

            string lpKeyName,

            string lpDefault,

            System.Text.StringBuilder lpReturnedString,

            int nSize,

            string lpFileName
            );

        /// <summary>
        /// Writes one key under a section and creates the file or the section when either does not
        /// exist yet. Callers here do not check its return value, so a failed write does not stop a
        /// save.
        /// </summary>
        [DllImport("kernel32")]
        public static extern long WritePrivateProfileString(
            string Section,         // INI File Section
            string Key,             // INI File Key
            string Value,           // INI File Value
            string FilePath         // INI File (text file) 
            );
        /// <summary>
        /// Writes the whole map definition of xr to FileName and keeps the previous file as
        /// FileName plus ".bak". It returns true when every step finishes. Any exception, from the
        /// file operations or from a map object, is swallowed and gives false, and the target file
        /// may then be partly written.
        /// </summary>
        public bool SaveToFile(
            AxXr xr,
            string FileName
            )
        {
            try
            {
                FileInfo fileInfo = new FileInfo(FileName);
                // Keeps exactly one backup. For "map.ldf" the previous contents end up in
                // "map.ldf.bak".
                if (fileInfo.Exists)
                {
                    // Backup
                    string strBackupFileName = FileName + ".bak";

                    FileInfo FileInfoBackupFile = new FileInfo(strBackupFileName);
                    // FileInfo.Delete does not throw when the file is absent. CopyTo without the
                    // overwrite flag throws when the target exists, so the old backup has to be
                    // removed first.
                    FileInfoBackupFile.Delete();

                    fileInfo.CopyTo(strBackupFileName);
                }

                // Starting from an empty file stops stale sections from surviving. Suppose the old
                // file had five layers and the map now has three. Without this delete, LAYER3 and
                // LAYER4 would stay in the file and LoadFromFile would add them back.
                fileInfo.Delete();
                // The colour is stored as the decimal OLE integer, in which red sits in the low
                // byte. Pure red therefore becomes "255", and LoadFromFile turns it back with
                // ColorTranslator.FromOle. Booleans are stored through bool.ToString as "True" or
                // "False".
                WritePrivateProfileString("Config", "BackgroundColor", ColorTranslator.ToOle(xr.MapBackgoundColor).ToString(), FileName);
                WritePrivateProfileString("Config", "ScaleBarVisible", xr.ScaleBarVisible.ToString(), FileName);

                int layerCount = xr.Layers.Count;

                int i;
                int j;
                int imageIndex = 0;
                XrMapLib.Resources xrRes;
                xrRes = xr.Resources;
                XrMapLib.ResourceIterator pResIter;
                pResIter = xrRes.ResetIterator();
                // Each image resource gets its own section, numbered from IMAGE0 in iterator
                // order. LoadFromFile re-adds the images by these names, and point symbols refer
                // to them through PointImage.
                while (xrRes.NextIteratorForImage(pResIter))
                {
                    String ImageIniSectionName = "IMAGE" + imageIndex.ToString();
                    String imageName;
                    String imageConnString;
                    imageName = pResIter.ResourceName;
                    imageConnString = pResIter.ConnectionString;
                    WritePrivateProfileString(ImageIniSectionName, "Name", imageName, FileName);
                    WritePrivateProfileString(ImageIniSectionName, "Path", imageConnString, FileName);
                    imageIndex++;
                }

                // The section number follows the layer's position in xr.Layers. LoadFromFile adds
                // layers in ascending section order, so the saved order is restored.
                for (i = 0; i < layerCount; i++)
                {
                    String LayerName;
                    LayerName = xr.Layers.GetLayerName(i);
                    XrMapLib.ShapeMapLayer ShapeMapLayer;
                    ShapeMapLayer = xr.Layers.GetLayerAsShapeMap(LayerName);

                    String LayerIniSectionName = "LAYER" + i.ToString();

                    String strConn;
                    strConn = xr.Layers.GetConnectionString(LayerName);

                    WritePrivateProfileString(LayerIniSectionName, "Name", LayerName, FileName);
                    WritePrivateProfileString(LayerIniSectionName, "Connection", strConn, FileName);
                    // Alpha and colour values are written as plain decimal numbers. LoadFromFile
                    // parses FillAlpha as a byte and the colours as uint, so the text must stay
                    // within those ranges.
                    WritePrivateProfileString(LayerIniSectionName, "FillAlpha", ShapeMapLayer.FillSymbol.Alpha.ToString(), FileName);
                    WritePrivateProfileString(LayerIniSectionName, "FillColor", ShapeMapLayer.FillSymbol.Color.ToString(), FileName);
                    WritePrivateProfileString(LayerIniSectionName, "LineAlpha", ShapeMapLayer.LineSymbol.Alpha.ToString(), FileName);
                    WritePrivateProfileString(LayerIniSectionName, "LineColor", ShapeMapLayer.LineSymbol.Color.ToString(), FileName);
                    WritePrivateProfileString(LayerIniSectionName, "PointSize", ShapeMapLayer.PointSymbol.Size.ToString(), FileName);
                    WritePrivateProfileString(LayerIniSectionName, "PointImage", ShapeMapLayer.PointSymbol.ImageName, FileName);
                    WritePrivateProfileString(LayerIniSectionName, "FillHollow", ShapeMapLayer.FillSymbol.Hollow.ToString(), FileName);
                    WritePrivateProfileString(LayerIniSectionName, "LineWidth", ShapeMapLayer.LineSymbol.Width.ToString(), FileName);
                    WritePrivateProfileString(LayerIniSectionName, "LineEndRounding", ShapeMapLayer.LineSymbol.RoundingEnd.ToString(), FileName);
                    // The line style enum is stored as its integer value, not its name.
                    // LoadFromFile casts the parsed int straight back to XrLineStyleEnum.
                    WritePrivateProfileString(LayerIniSectionName, "LineStyle", ((int)ShapeMapLayer.LineSymbol.Style).ToString(), FileName);
                    WritePrivateProfileString(LayerIniSectionName, "DashPattern", ShapeMapLayer.LineSymbol.DashPattern, FileName);
                    bool bIsMapTheme;
                    // Only the one theme type compared here is persisted. Any other theme type is
                    // saved as "False", and LoadFromFile does not recreate it.
                    bIsMapTheme = (ShapeMapLayer.MapThemeType == XrMapLib.XrShapeMapThemeTypeEnum.xrStdork3DTheme);

                    WritePrivateProfileString(LayerIniSectionName, "MapTheme3D", bIsMapTheme.ToString(), FileName);
                    // The height field and weight keys are written only for a 3D-themed layer.
                    // LoadFromFile reads them only when MapTheme3D is "True", which keeps the two
                    // sides in step.
                    if (bIsMapTheme == true)
                    {
                        XrMapLib.MapTheme3D pMapTheme;
                        pMapTheme = ShapeMapLayer.MapTheme as XrMapLib.MapTheme3D;

                        WritePrivateProfileString(LayerIniSectionName, "MapTheme3DFieldName", pMapTheme.HeightFieldName, FileName);
                        WritePrivateProfileString(LayerIniSectionName, "HeightWeight", pMapTheme.HeightWeight.ToString(), FileName);
                    }

                    XrMapLib.Visiblility pVis;
                    // The same four visibility keys are written for labels further down, each
                    // under its own LABEL section.
                    pVis = xr.Layers.GetVisibility(LayerName);
                    WritePrivateProfileString(LayerIniSectionName, "Visible", pVis.InnerVisible.ToString(), FileName);
                    WritePrivateProfileString(LayerIniSectionName, "UseMapScale", pVis.UseMapScale.ToString(), FileName);
                    WritePrivateProfileString(LayerIniSectionName, "MaxMapScale", pVis.MaxMapScale.ToString(), FileName);
                    WritePrivateProfileString(LayerIniSectionName, "MinMapScale", pVis.MinMapScale.ToString(), FileName);
                }

                // write label definition
                int labelIndex = 0;
                // Label sections are numbered across all layers, not per layer. If layer 0 has two
                // labels and layer 1 has one, they become LABEL0, LABEL1 and LABEL2.
                // TargetLayerName records which layer each label belongs to.
                for (j = 0; j < layerCount; j++)
                {
                    String sTargetLayerName;
                    sTargetLayerName = xr.Layers.GetLayerName(j);

                    XrMapLib.LabelIterator pLabelIter;
                    pLabelIter = xr.Labels.ResetIterator(sTargetLayerName);
                    XrMapLib.Label pLabel = null;
                    // NextIterator returns null after the last label of the current layer, which
                    // ends that layer's labels. A layer with no labels writes no sections.
                    while ((pLabel = xr.Labels.NextIterator(pLabelIter)) != null)
                    {
                        String LabelIniSectionName = "LABEL" + labelIndex.ToString();
                        WritePrivateProfileString(LabelIniSectionName, "TargetLayerName", sTargetLayerName, FileName);
                        WritePrivateProfileString(LabelIniSectionName, "ExpressionString", pLabel.ExpressionString, FileName);
                        WritePrivateProfileString(LabelIniSectionName, "FontName", pLabel.Font.Name, FileName);
                        WritePrivateProfileString(LabelIniSectionName, "FontSize", pLabel.Font.Size.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "FontBold", pLabel.Font.Bold.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "FontUnderline", pLabel.Font.Underline.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "FontItalic", pLabel.Font.Italic.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "FontColor", pLabel.Font.Color.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "EffectEnable", pLabel.Effect.Enable.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "EffectGlowColor", pLabel.Effect.GlowColor.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "EffectGlowEnable", pLabel.Effect.GlowEnable.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "EffectOutlineColor", pLabel.Effect.OutlineColor.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "EffectOutlineEnable", pLabel.Effect.OutlineEnable.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "EffectShadowColor", pLabel.Effect.ShadowColor.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "EffectShadowEnable", pLabel.Effect.ShadowEnable.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "EffectGlowRange", pLabel.Effect.GlowRange.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "EffectOutlineWidth", pLabel.Effect.OutlineWidth.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "EffectShadowDepth", pLabel.Effect.ShadowDepth.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "OffsetYPixelUnit", pLabel.Offset.YPixelUnit.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "OffsetXPixelUnit", pLabel.Offset.XPixelUnit.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "OffsetHeightUnit", pLabel.Offset.HeightUnit.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "OffsetWidthUnit", pLabel.Offset.WidthUnit.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "TextBoxLineColor", pLabel.TextBox.LineColor.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "TextBoxFillColor", pLabel.TextBox.FillColor.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "TextBoxMarginX", pLabel.TextBox.MarginX.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "TextBoxMarginY", pLabel.TextBox.MarginY.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "TextBoxShadowEnable", pLabel.TextBox.ShadowEnable.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "TextBoxEnable", pLabel.TextBox.Enable.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "TextBoxLineWidth", pLabel.TextBox.LineWidth.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "TextBoxShadowDepth", pLabel.TextBox.ShadowDepth.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "TextBoxRoundingRadius", pLabel.TextBox.RoundingRadius.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "TextBoxShadowColor", pLabel.TextBox.ShadowColor.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "TextBoxOffsetY", pLabel.TextBox.OffsetY.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "TextBoxOffsetX", pLabel.TextBox.OffsetX.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "RotateRepeat", pLabel.Rotate.Repeat.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "RotateSpaceBetweenWord", pLabel.Rotate.SpaceBetweenWord.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "RotateSpaceBetweenChar", pLabel.Rotate.SpaceBetweenChar.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "RotateEnable", pLabel.Rotate.Enable.ToString(), FileName);
                        // SmartLabel is the one label key that LoadFromFile tolerates as missing,
                        // because it reads it with a default of "True".
                        WritePrivateProfileString(LabelIniSectionName, "SmartLabel", pLabel.SmartLabel.ToString(), FileName);
                        XrMapLib.Visiblility pVis;
                        pVis = pLabel.Visibility;
                        WritePrivateProfileString(LabelIniSectionName, "Visible", pVis.InnerVisible.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "UseMapScale", pVis.UseMapScale.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "MaxMapScale", pVis.MaxMapScale.ToString(), FileName);
                        WritePrivateProfileString(LabelIniSectionName, "MinMapScale", pVis.MinMapScale.ToString(), FileName);

                        labelIndex++;
                    }
                }
                // Reached only when every write call and every property read above completed
                // without throwing.
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Rebuilds the map in xr from a file written by SaveToFile and reports each image, layer
        /// and label in the progress list before and after adding it. Layers and labels are also
        /// added to toc. Control.Invoke runs each delegate on the thread that owns that control and
        /// waits for it to finish. It returns false without a message when the file does not exist.
        /// Any other exception shows its message and returns false, and whatever was added before
        /// the failure stays in the map.
        /// </summary>
        public bool LoadFromFile(
            AxXr xr,
            string FileName,
            frmLoadLayers parent,
            ListBox listBox,
            TOC toc
            )
        {
            try
            {
                FileInfo fileInfo = new FileInfo(FileName);
                // Nothing in the map is changed on this path, and no message is shown.
                if (fileInfo.Exists == false)
                {
                    return false;
                }
                // One 256-character buffer is reused for every key. Each call overwrites its
                // contents, so every value must be copied with ToString before the next call.
                // Anything longer than 255 characters, such as a long connection string, comes
                // back truncated.
                StringBuilder sb = new StringBuilder(256);

                GetPrivateProfileString("Config", "BackgroundColor", "", sb, 256, FileName);
                // The two Config keys are optional. An empty result leaves the control's current
                // value unchanged, unlike the layer and label keys below.
                if (sb.Length > 0)
                {
                    // The stored OLE integer is decoded back into a Color. For example "255"
                    // yields pure red, as SaveToFile wrote it.
                    xr.MapBackgoundColor = ColorTranslator.FromOle(int.Parse(sb.ToString()));
                }

                GetPrivateProfileString("Config", "ScaleBarVisible", "", sb, 256, FileName);
                if (sb.Length > 0)
                {
                    xr.ScaleBarVisible = bool.Parse(sb.ToString());
                }

                // 이미지는 파일로부터 가져오기
                int imageIndex = 0;
                // Images are added before any layer, so a layer's PointImage name can be resolved
                // through xr.Resources. The loop stops at the first IMAGEn section without a Name,
                // and any later sections are ignored. Existing image resources are not removed
                // first.
                while (true)
                {
                    String ImageIniSectionName = "IMAGE" + imageIndex.ToString();
                    GetPrivateProfileString(ImageIniSectionName, "Name", "", sb, 256, FileName);
                    if (sb.Length == 0)
                    {
                        break;
                    }
                    String imageName = sb.ToString();

                    GetPrivateProfileString(ImageIniSectionName, "Path", "", sb, 256, FileName);
                    String imagePath = sb.ToString();

                    // The message is added as a new list item and then replaced with the " - OK"
                    // form once the step succeeds. A step that throws therefore leaves its "..."
                    // line as the last entry.
                    parent.Invoke(parent.ListBoxAddItemDelegateFunction, "Adding Image " + imageName + "...");
                    xr.Resources.AddImageResource(imageName, imagePath);
                    parent.Invoke(parent.ListBoxUpdateLastItemDelegateFunction, "Image " + imageName + " - OK");

                    imageIndex++;
                }

                // Opens a batch of TOC changes, which is closed by EndUpdateDelegateFunction after
                // the last label.
                toc.Invoke(toc.BeginUpdateDelegateFunction);
                // Every existing layer is dropped before the saved layers are added, so the map
                // ends up holding only the file's layers.
                xr.Layers.RemoveAllLayer();

                // 이미 저장된 레이어 정보로부터 레이어를 다시 등록해 줌.
                int layerIndex = 0;
                // Same numbering rule as the images: the loop stops at the first LAYERn section
                // without a Name.
                while (true)
                {
                    String LayerIniSectionName = "LAYER" + layerIndex.ToString();
                    GetPrivateProfileString(LayerIniSectionName, "Name", "", sb, 256, FileName);
                    if (sb.Length == 0)
                    {
                        break;
                    }
                    String LayerName = sb.ToString();

                    GetPrivateProfileString(LayerIniSectionName, "Connection", "", sb, 256, FileName);
                    String strConn = sb.ToString();

                    parent.Invoke(parent.ListBoxAddItemDelegateFunction, "Adding Layer " + LayerName + "...");
                    xr.Layers.AddShapeMapLayer(LayerName, strConn);
                    // The call waits on the layer's connection before the TOC entry is added and
                    // before its symbol properties are set.
                    xr.WaitForAllConnections();
                    toc.Invoke(toc.AddLayerItemDelegateFunction, LayerName);
                    parent.Invoke(parent.ListBoxUpdateLastItemDelegateFunction, "Layer " + LayerName + " - OK");

                    XrMapLib.ShapeMapLayer ShapeMapLayer;
                    ShapeMapLayer = xr.Layers.GetLayerAsShapeMap(LayerName);

                    // From here on each key is required. A missing key returns "", and the Parse
                    // calls throw FormatException on it, which ends the whole load through the
                    // catch below.
                    GetPrivateProfileString(LayerIniSectionName, "FillAlpha", "", sb, 256, FileName);
                    ShapeMapLayer.FillSymbol.Alpha = byte.Parse(sb.ToString());

                    GetPrivateProfileString(LayerIniSectionName, "FillColor", "", sb, 256, FileName);
                    ShapeMapLayer.FillSymbol.Color = uint.Parse(sb.ToString());

                    GetPrivateProfileString(LayerIniSectionName, "LineAlpha", "", sb, 256, FileName);
                    // LineAlpha is parsed as an int and then cast to byte. In the default
                    // unchecked context a value such as 300 wraps to 44. FillAlpha, by contrast,
                    // goes through byte.Parse, which rejects values above 255.
                    ShapeMapLayer.LineSymbol.Alpha = (byte)(int.Parse(sb.ToString()));

                    GetPrivateProfileString(LayerIniSectionName, "LineColor", "", sb, 256, FileName);
                    ShapeMapLayer.LineSymbol.Color = uint.Parse(sb.ToString());

                    GetPrivateProfileString(LayerIniSectionName, "PointSize", "", sb, 256, FileName);
                    ShapeMapLayer.PointSymbol.Size = int.Parse(sb.ToString());

                    GetPrivateProfileString(LayerIniSectionName, "PointImage", "", sb, 256, FileName);
                    // The name is looked up among the resources, which is why the images are
                    // loaded before the layers.
                    ShapeMapLayer.PointSymbol.SetImage(sb.ToString(), xr.Resources);

                    GetPrivateProfileString(LayerIniSectionName, "FillHollow", "", sb, 256, FileName);
                    ShapeMapLayer.FillSymbol.Hollow = bool.Parse(sb.ToString());

                    GetPrivateProfileString(LayerIniSectionName, "LineWidth", "", sb, 256, FileName);
                    ShapeMapLayer.LineSymbol.Width = int.Parse(sb.ToString());

                    GetPrivateProfileString(LayerIniSectionName, "LineEndRounding", "", sb, 256, FileName);
                    ShapeMapLayer.LineSymbol.RoundingEnd = bool.Parse(sb.ToString());

                    GetPrivateProfileString(LayerIniSectionName, "LineStyle", "", sb, 256, FileName);
                    // The integer written by SaveToFile is cast straight back to the enum, and the
                    // cast does not check the value.
                    ShapeMapLayer.LineSymbol.Style = (XrMapLib.XrLineStyleEnum)int.Parse(sb.ToString());

                    GetPrivateProfileString(LayerIniSectionName, "DashPattern", "", sb, 256, FileName);
                    ShapeMapLayer.LineSymbol.DashPattern = sb.ToString();

                    GetPrivateProfileString(LayerIniSectionName, "MapTheme3D", "", sb, 256, FileName);
                    // The comparison is case-sensitive against bool.ToString's "True". Any other
                    // text, including a missing key, leaves the layer without a 3D theme.
                    if (sb.ToString().CompareTo("True") == 0)
                    {
                        XrMapLib.MapTheme3D pMapTheme;
                        // The returned theme object is configured in place through the two keys
                        // below.
                        pMapTheme = ShapeMapLayer.Set3DTheme();

                        GetPrivateProfileString(LayerIniSectionName, "MapTheme3DFieldName", "", sb, 256, FileName);
                        pMapTheme.HeightFieldName = sb.ToString();

                        GetPrivateProfileString(LayerIniSectionName, "HeightWeight", "", sb, 256, FileName);
                        pMapTheme.HeightWeight = double.Parse(sb.ToString());
                    }

                    XrMapLib.Visiblility pVis;
                    // The layer's visibility object is fetched and its properties are assigned one
                    // by one. double.Parse uses the current culture, so scale values must be
                    // written with the same decimal separator as the culture that reads them.
                    pVis = xr.Layers.GetVisibility(LayerName);
                    GetPrivateProfileString(LayerIniSectionName, "Visible", "", sb, 256, FileName);
                    pVis.InnerVisible = bool.Parse(sb.ToString());

                    GetPrivateProfileString(LayerIniSectionName, "UseMapScale", "", sb, 256, FileName);
                    pVis.UseMapScale = bool.Parse(sb.ToString());

                    GetPrivateProfileString(LayerIniSectionName, "MaxMapScale", "", sb, 256, FileName);
                    pVis.MaxMapScale = double.Parse(sb.ToString());

                    GetPrivateProfileString(LayerIniSectionName, "MinMapScale", "", sb, 256, FileName);
                    pVis.MinMapScale = double.Parse(sb.ToString());

                    layerIndex++;
                }

                int labelIndex = 0;
                // Labels are read until the first LABELn section without a TargetLayerName. The
                // target layer must have been added above for AddLabel to attach the label to it.
                while (true)
                {
                    String LabelIniSectionName = "LABEL" + labelIndex.ToString();
                    GetPrivateProfileString(LabelIniSectionName, "TargetLayerName", "", sb, 256, FileName);
                    if (sb.Length == 0)
                    {
                        break;
                    }
                    String sTargetLayerName = sb.ToString();

                    GetPrivateProfileString(LabelIniSectionName, "ExpressionString", "", sb, 256, FileName);
                    String strExpr = sb.ToString();

                    parent.Invoke(parent.ListBoxAddItemDelegateFunction, "Adding Label " + sTargetLayerName + strExpr + "...");
                    // A label is identified by its layer and expression text. GetLabel below uses
                    // that same pair to fetch the label it just added, so its properties can be
                    // set.
                    xr.Labels.AddLabel(sTargetLayerName, strExpr);
                    toc.Invoke(toc.AddLabelItemDelegateFunction, sTargetLayerName, strExpr);
                    parent.Invoke(parent.ListBoxUpdateLastItemDelegateFunction, "Label " + sTargetLayerName + strExpr + " - OK");

                    XrMapLib.Label pLabel;
                    pLabel = xr.Labels.GetLabel(sTargetLayerName, strExpr);

                    GetPrivateProfileString(LabelIniSectionName, "FontName", "", sb, 256, FileName);
                    pLabel.Font.Name = sb.ToString();

                    GetPrivateProfileString(LabelIniSectionName, "FontSize", "", sb, 256, FileName);
                    pLabel.Font.Size = int.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "FontBold", "", sb, 256, FileName);
                    pLabel.Font.Bold = bool.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "FontUnderline", "", sb, 256, FileName);
                    pLabel.Font.Underline = bool.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "FontItalic", "", sb, 256, FileName);
                    pLabel.Font.Italic = bool.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "FontColor", "", sb, 256, FileName);
                    pLabel.Font.Color = uint.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "EffectEnable", "", sb, 256, FileName);
                    pLabel.Effect.Enable = bool.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "EffectGlowColor", "", sb, 256, FileName);
                    pLabel.Effect.GlowColor = uint.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "EffectGlowEnable", "", sb, 256, FileName);
                    pLabel.Effect.GlowEnable = bool.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "EffectOutlineColor", "", sb, 256, FileName);
                    pLabel.Effect.OutlineColor = uint.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "EffectOutlineEnable", "", sb, 256, FileName);
                    pLabel.Effect.OutlineEnable = bool.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "EffectShadowColor", "", sb, 256, FileName);
                    pLabel.Effect.ShadowColor = uint.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "EffectShadowEnable", "", sb, 256, FileName);
                    pLabel.Effect.ShadowEnable = bool.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "EffectGlowRange", "", sb, 256, FileName);
                    pLabel.Effect.GlowRange = int.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "EffectOutlineWidth", "", sb, 256, FileName);
                    pLabel.Effect.OutlineWidth = int.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "EffectShadowDepth", "", sb, 256, FileName);
                    pLabel.Effect.ShadowDepth = int.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "OffsetYPixelUnit", "", sb, 256, FileName);
                    pLabel.Offset.YPixelUnit = int.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "OffsetXPixelUnit", "", sb, 256, FileName);
                    pLabel.Offset.XPixelUnit = int.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "OffsetHeightUnit", "", sb, 256, FileName);
                    pLabel.Offset.HeightUnit = int.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "OffsetWidthUnit", "", sb, 256, FileName);
                    pLabel.Offset.WidthUnit = int.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "TextBoxLineColor", "", sb, 256, FileName);
                    pLabel.TextBox.LineColor = uint.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "TextBoxFillColor", "", sb, 256, FileName);
                    pLabel.TextBox.FillColor = uint.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "TextBoxMarginX", "", sb, 256, FileName);
                    pLabel.TextBox.MarginX = int.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "TextBoxMarginY", "", sb, 256, FileName);
                    pLabel.TextBox.MarginY = int.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "TextBoxShadowEnable", "", sb, 256, FileName);
                    pLabel.TextBox.ShadowEnable = bool.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "TextBoxEnable", "", sb, 256, FileName);
                    pLabel.TextBox.Enable = bool.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "TextBoxLineWidth", "", sb, 256, FileName);
                    pLabel.TextBox.LineWidth = int.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "TextBoxShadowDepth", "", sb, 256, FileName);
                    pLabel.TextBox.ShadowDepth = int.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "TextBoxRoundingRadius", "", sb, 256, FileName);
                    pLabel.TextBox.RoundingRadius = int.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "TextBoxShadowColor", "", sb, 256, FileName);
                    pLabel.TextBox.ShadowColor = uint.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "TextBoxOffsetY", "", sb, 256, FileName);
                    pLabel.TextBox.OffsetY = int.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "TextBoxOffsetX", "", sb, 256, FileName);
                    pLabel.TextBox.OffsetX = int.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "RotateRepeat", "", sb, 256, FileName);
                    pLabel.Rotate.Repeat = bool.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "RotateSpaceBetweenWord", "", sb, 256, FileName);
                    pLabel.Rotate.SpaceBetweenWord = int.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "RotateSpaceBetweenChar", "", sb, 256, FileName);
                    pLabel.Rotate.SpaceBetweenChar = int.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "RotateEnable", "", sb, 256, FileName);
                    pLabel.Rotate.Enable = bool.Parse(sb.ToString());

                    // Files without a SmartLabel key load with smart labelling on. Every other
                    // label key is required.
                    GetPrivateProfileString(LabelIniSectionName, "SmartLabel", "True", sb, 256, FileName);
                    pLabel.SmartLabel = bool.Parse(sb.ToString());

                    XrMapLib.Visiblility pVis;
                    pVis = pLabel.Visibility;
                    GetPrivateProfileString(LabelIniSectionName, "Visible", "", sb, 256, FileName);
                    pVis.InnerVisible = bool.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "UseMapScale", "", sb, 256, FileName);
                    pVis.UseMapScale = bool.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "MaxMapScale", "", sb, 256, FileName);
                    pVis.MaxMapScale = double.Parse(sb.ToString());

                    GetPrivateProfileString(LabelIniSectionName, "MinMapScale", "", sb, 256, FileName);
                    pVis.MinMapScale = double.Parse(sb.ToString());

                    labelIndex++;
                }
                // Closes the TOC batch opened before the layers were loaded. An exception before
                // this line jumps to the catch, so this call is not reached.
                toc.Invoke(toc.EndUpdateDelegateFunction);

                return true;
            }
            catch (Exception ex)
            {
                // The exception's message is shown in a message box with no other context, and the
                // caller receives false.
                MessageBox.Show(ex.Message);
                return false;
            }
        }
    }
}
