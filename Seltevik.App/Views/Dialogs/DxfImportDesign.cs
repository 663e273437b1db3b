/*
 * Shows a DXF file in an Eyeshot design control and lets the user pick an outline from it. When
 * the control's handle is created, the view model is taken from DataContext, the viewport becomes
 * a flat plan view with layer-based selection, and the file named by the view model is loaded and
 * shifted so its bounding box starts at the origin. Picking a curve gathers the curves of its
 * layer and either reduces the document to one selected composite contour or selects the connected
 * run around the picked curve. A double click zooms to fit.
 */
using Seltevik.App.ViewModels.Dialogs;
using devDept.Eyeshot;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Seltevik.App.Views.Dialogs
{
    public class DxfImportDesign: Design
    {
        /// <summary>
        /// Assigned in OnHandleCreated; LoadDxf reads FileName from it, so it must be set before
        /// loading.
        /// </summary>
        public ImportDxfDialogViewModel ViewModel { get; set; }

        public DxfImportDesign():base()
        {
            SelectionChanged += DxfImportDesign_SelectionChanged;
            MouseLeftButtonDown += DxfImportDesign_MouseLeftButtonDown;
        }

        private void DxfImportDesign_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a double click refits the view; Invalidate then requests a redraw.
            if (e.ClickCount==2)
            {
                ZoomFit();
                Invalidate();
            }
            
        }

        private void DxfImportDesign_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added item is examined, even when several are selected at once.
            if (e.AddedItems.Count > 0)
            {
                SelectedItem si = e.AddedItems[0];
                Entity entity = si.Item as Entity;
                if ((entity != null)&&(entity is ICurve))
                {
                    // A picked region is deselected at once and handling stops, so only plain
                    // curves drive contour selection.
                    if (si.Item is Region)
                    {
                        si.Select(false);
                        return;
                    }
                    if ((si.Item is ICurve))
                    {
                        ICurve curve = (si.Item as ICurve);
                        // Curves are collected from all document entities for the picked entity's
                        // layer, then joined into connected chains.
                        List<ICurve> curves = Core.CurveHelpers.ExtractCurves(Document.Entities, entity.LayerName);
                       ICurve[] cc= Utility.GetConnectedCurves(curves);
                        // Exactly one chain that is a CompositeCurve means the whole layer forms a
                        // single contour.
                        if (cc.Count() == 1 && cc[0] is CompositeCurve)
                        {
                            CompositeCurve contour = (CompositeCurve)cc[0];
                            // Clearing removes every entity, other layers included, so the
                            // document keeps only the contour's pieces, each marked selected.
                            Document.Entities.Clear();
                            foreach (ICurve c in contour.CurveList)
                            {
                                Entity e1 = c as Entity;
                                if(e1!=null)
                                {
                                    Document.Entities.Add(e1);
                                    e1.SetSelection(true);
                                }
                               
                            }
                            // Regen rebuilds display data after the swap before the viewport is
                            // redrawn.
                            Document.Entities.Regen();
                            Invalidate();
                            Refresh();
                        }
                        else
                        {
                            // Otherwise the document stays unchanged and only curves connected to
                            // the picked one are selected.
                            var bendCurves = Core.CurveHelpers.ExtractConnectedContour(curve, curves);
                            bendCurves.ForEach(c => 
                            {
                                Entity e2 = c as Entity;
                                if (e2 != null)
                                {
                                    e2.SetSelection(true);
                                }
                            });
                        }
                       
                    }
                }
                else if (entity is BlockReference)
                {
                }                
                else
                {
                    // Entity is null when the item is not an Entity, so nothing is deselected
                    // then.
                    entity?.SetSelection(false);
                }

            }
            if (e.RemovedItems.Count > 0)
            {
                for (int i = 0; i < e.RemovedItems.Count; i++)
                {
                    SelectedItem si = e.RemovedItems[i];
                    Entity entity = si.Item as Entity;

                }
            }
        }

        private void HideLayers(string layer)
        {
            if ((layer!=null)&&(layer!=""))
            {
                foreach(Layer l in Layers)
                {
                    if(l.Name==layer) l.Visible = true;
                    else l.Visible = false;
                }
            }                     
        }

        /// <summary>
        /// Order matters here: ViewModel is read from DataContext before LoadDxf uses it, and
        /// viewport settings are applied before the file is loaded.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            this.ActiveViewport.Grid.Visible = false;
            ActiveViewport.Rotate.Enabled = false;
            this.SetView(devDept.Eyeshot.viewType.Plan);
            this.ActiveViewport.DisplayMode = devDept.Eyeshot.displayType.Shaded;
            this.WaitCursorMode = waitCursorType.Progress;
            // If DataContext is not an ImportDxfDialogViewModel, ViewModel is null and LoadDxf
            // fails when reading FileName.
            ViewModel=this.DataContext as ImportDxfDialogViewModel;
            // Selection works per layer, matching the handler that gathers curves by the picked
            // entity's layer.
            ActionMode = devDept.Eyeshot.actionType.SelectByLayer;
            this.SelectionFilterMode = selectionFilterType.Entity;
            this.MultipleSelection = true;
            Selection.Color = System.Drawing.Color.DarkRed;
            Selection.LineWeightScaleFactor = 4;
            LoadDxf();
        }

        private void LoadDxf()
        {
            ReadAutodesk dxfTranslatorTruncated = new ReadAutodesk(ViewModel.FileName);
            dxfTranslatorTruncated.DoWork();
            dxfTranslatorTruncated.AddTo(Document);
            foreach(Layer l in Document.Layers)
            {
                // Every layer is drawn black, so only the dark red selection stands out.
                l.Color = System.Drawing.Color.Black;
            }
            // The bounding box must be refreshed before BoxMin is read, or the shift would use
            // stale bounds.
            Document.Entities.UpdateBoundingBox();
            // Example: with BoxMin at (-20, 5), every entity moves by (20, -5), putting the
            // lower-left corner at the origin.
            double moveX = -Document.Entities.BoxMin.X;
            double moveY = -Document.Entities.BoxMin.Y;
            for (int i = 0; i < Document.Entities.Count; i++)
                Document.Entities[i].Translate(moveX, moveY);
            // Regen rebuilds geometry after the translation; ZoomFit comes last so it fits the
            // shifted drawing.
            Document.Entities.Regen();
            Invalidate();
            Refresh();
            ZoomFit();
        }

        private void LoadDwg()
        {
            ReadAutodesk dxfTranslatorTruncated = new ReadAutodesk(ViewModel.FileName);
            dxfTranslatorTruncated.DoWork();
            Blocks.AddRange(dxfTranslatorTruncated.Blocks);
            foreach (Layer l in dxfTranslatorTruncated.Layers)
                if (!Layers.Contains(l.Name))
                    Layers.Add(l.Name);
            Entities.AddRange(dxfTranslatorTruncated.Entities);
            Invalidate();
            Refresh();
            ZoomFit();
        }
    }
}
