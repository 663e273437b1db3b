/*
 * Renders DXF drawings to images through a single Eyeshot Design control shared through Default.
 * Initialize must run first to create and configure that control. DxfToBitmap then clears the
 * control and loads a file into it on the application's dispatcher thread. It moves the drawing to
 * the origin, fits the view and returns the rendered image as a Base64 string.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Seltevik.App.Services
{
    public class CadService
    {
        private Design design;

        public static CadService Default { get; } = new CadService();
        public CadService()
        {

        }

        public void Initialize()
        {
            design = new Design();
            design.InitializeViewports();
            design.CreateControl();
            design.Viewports[0].Grids.Add(new Grid());
            design.Size = new Size(1300, 1300);
            design.Grid.Visible = false;

            design.Background.StyleMode = devDept.Graphics.backgroundStyleType.Solid;
 
            design.ActiveViewport.Grid.Visible = false;

            //disable shaded paths
            design.ActiveViewport.DisplayMode = displayType.Flat;
            design.Flat.SilhouettesDrawingMode = silhouettesDrawingType.None;

            design.AskForAntiAliasing = true;
            design.AntiAliasing = true;

            design.SetView(viewType.FrontTopLeft);
            design.ErrorOccurred += Design_ErrorOccurred;
        }
        
        private void Design_ErrorOccurred(object sender, Workspace.ErrorOccurredEventArgs args)
        {
        }

        public string DxfToBitmap(string dxfFile, int width, int height)
        {
            // The whole load-and-render runs on the dispatcher thread, and t.Wait blocks the
            // caller until the image string is ready.
            var t = System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // Empties every collection so nothing from the previously rendered drawing appears
                // in this one.
                design.Blocks.Clear();
                design.Entities.Clear();
                design.Layers.Clear();
                design.LineTypes.Clear();
                design.TextStyles.Clear();

                ReadAutodesk arf = new ReadAutodesk(dxfFile, null, false, true);
                arf.DoWork();

                Bitmap bmp;
                try
                {
                    arf.Layers[0].Color = System.Drawing.Color.Green;
                    design.LineTypes.AddRange(arf.LineTypes);
                    design.TextStyles.AddRange(arf.TextStyles);

                    if (arf.Blocks != null && arf.Blocks.Count > 0)
                        design.Blocks.AddRange(arf.Blocks);

                    foreach (Layer l in arf.Layers)
                    {
                        // Adds each imported layer name only once, skipping names the design
                        // already holds.
                        if (!design.Layers.Contains(l.Name))
                            design.Layers.Add(l.Name);
                    }

                    design.Entities.AddRange(arf.Entities);

                    design.Document.Entities.UpdateBoundingBox();
                    // Shifts every entity by the negated bounding-box minimum so the lower-left
                    // corner sits at the origin; a BoxMin of (-20, 5) moves everything by (+20,
                    // -5), and Z is unchanged.
                    var offsetX = -design.Document.Entities.BoxMin.X;
                    var offsetY = -design.Document.Entities.BoxMin.Y;
                    for (var i = 0; i < design.Document.Entities.Count; i++)
                        design.Document.Entities[i].Translate(offsetX, offsetY, 0);


#pragma warning disable CS0618
                    design.Document.Entities.Regen(null);
#pragma warning restore CS0618

                }
                catch (Exception ex)
                {
                }

                design.Invalidate();
                design.Refresh();
                // Fits the view to the drawing after the refresh, so the whole drawing fills the
                // width × height image rendered below.
                design.ZoomFit();
                design.UpdateBoundingBox();
                bmp = design.RenderToBitmap(new Size(width, height));

                ImageConverter converter = new ImageConverter();
                // ImageConverter turns the bitmap into encoded image bytes, which are returned as
                // Base64 text.
                return Convert.ToBase64String((byte[])converter.ConvertTo(bmp, typeof(byte[])));
            });
            t.Wait();
            return t.Result;
        }
    }
}
