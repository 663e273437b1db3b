/*
 * Renders a one-page PDF report for a profile and saves it beside the current profile file.
 * CreatePdf draws a header, an eleven-row table filled from the given Profile, a QR code holding
 * the profile's file name, a notes box and the given bitmap scaled into the lower half of the
 * page. It then saves under a name from GetUniqueFileName, which keeps an existing PDF from being
 * overwritten. Text is drawn with faces that MyFontResolver, registered in the private
 * constructor, loads from embedded Roboto resources.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Seltevik.App.Core;
using Seltevik.App.ProfileServices;
using Seltevik.Config;
using Notification.Wpf;
using PdfSharpCore.Drawing;
using PdfSharpCore.Fonts;
using PdfSharpCore.Pdf;
using QRCoder;
using Bitmap = System.Drawing.Bitmap;

namespace Seltevik.App.Services;

public class PdfService
{
    public static PdfService Default { get; } = new PdfService();

    /// <summary>
    /// FontResolver is a global PdfSharpCore setting, so setting it when Default is built puts it
    /// in place before any page is drawn.
    /// </summary>
    private PdfService()
    {
        GlobalFontSettings.FontResolver = new MyFontResolver();
    }

    /// <summary>
    /// Table data comes from p, while every file path comes from ProfileService's current profile
    /// reference. Any exception is turned into an error notification and is neither logged nor
    /// rethrown.
    /// </summary>
    public void CreatePdf(Bitmap bmp, Profile p)
    {
        var manager = new NotificationManager();
        try
        {
            // Chart to Image-----------------------------------------
            using var ms = new MemoryStream();
            bmp.Save(ms, ImageFormat.Png);
            ms.Position = 0;

            var profile = ProfileService.Default.CurrentProfileReference;
            // The chart goes through a temporary PNG named by swapping the .profile extension;
            // XImage.FromFile reads it and the file is deleted right away.
            var tmpChartFile = profile.FullName.Replace(".profile", ".png");
            bmp.Save(tmpChartFile, ImageFormat.Png);
            var xImageChart = XImage.FromFile(tmpChartFile);
            File.Delete(tmpChartFile);

            // Create PDF Document-----------------------------------------
            var doc = new PdfDocument();
            var page = doc.AddPage();
            page.Orientation = PdfSharpCore.PageOrientation.Portrait;
            page.Size = MachineConfigService.Instance.ConfigData.AppConfig.IsInch
                ? PdfSharpCore.PageSize.Letter
                : PdfSharpCore.PageSize.A4;

            var g = XGraphics.FromPdfPage(page);

            var pen = new XPen(XColor.FromArgb(44, 56, 96), .5);

            var slBrush = new XSolidBrush(XColor.FromArgb(44, 56, 96));

            // All coordinates are in points; on A4 (595 by 842) this leaves a 535 by 782 printable
            // area.
            var margin = 30.0;
            var width = page.Width - 2 * margin;
            var height = page.Height - 2 * margin;

            var captionFont = new XFont("Verdana", 18, XFontStyle.BoldItalic);
            var infoFont = new XFont("Verdana", 8, XFontStyle.Regular);
            var blackFont = new XFont("Verdana", 10, XFontStyle.Regular);
            var boldFont = new XFont("Verdana", 10, XFontStyle.Bold);

            // Horizontal line
            g.DrawLine(pen, margin, margin, margin + 20, margin);
            // The top rule is drawn in two pieces, leaving a gap from margin+20 to margin+130 for
            // the 110-point label.
            g.DrawLine(pen, margin + 130, margin, margin + width, margin);
            g.DrawString(string.Format("Created with SelteVik", profile.FullName), infoFont, slBrush,
                new XRect(margin + 20, margin - 5, 110, 10), XStringFormats.Center);

            // Caption
            g.DrawString(p.ProfileName, captionFont, XBrushes.Black, new XRect(margin, margin + 8, width, 20),
                XStringFormats.TopCenter);
            g.DrawString($"[ {profile.FullName} ]", infoFont, XBrushes.Gray, new XRect(margin, margin + 32, width, 10),
                XStringFormats.TopCenter);
            g.DrawLine(pen, margin, margin + 50, margin + width, margin + 50);

            var x = margin;
            // The table starts at y=100 with 11 rows of sizeX (16) points each, so it ends at 276;
            // sizeY is its total width, split into two 175-point columns.
            var y = 100.0;
            var sizeY = 350.0;
            var sizeX = 16.0;
            string[,] tabelData = new string[11, 2];
            tabelData[0, 0] = "Material";
            tabelData[0, 1] = p.MaterialData.Name + (p.Color != string.Empty ? ", " + p.Color : "");
            tabelData[1, 0] = "Materialstärke";
            tabelData[1, 1] = p.MaterialData.Thickness.ToString("0.00") + "mm";
            tabelData[2, 0] = "Blechlänge";
            tabelData[2, 1] = p.DisplayProfileLength.ToString("0.00") + "mm";
            tabelData[3, 0] = "Zuschnittbreite";
            tabelData[3, 1] = p.DisplayProfileWidth.ToString("0.00") + "mm";
            tabelData[4, 0] = "Zuschnittgröße";
            tabelData[4, 1] = p.DisplayFlatSheetSize.ToString("0.00") + "m²";
            tabelData[5, 0] = "Gewicht";
            tabelData[5, 1] = p.Mass.ToString("0.00") + "kg";
            tabelData[6, 0] = "";
            tabelData[6, 1] = "";
            tabelData[7, 0] = "Zusammenstecken";
            tabelData[7, 1] = p.IsStickTogether ? "Ja" : "Nein";
            tabelData[8, 0] = "Schneiden";
            tabelData[8, 1] = p.BendSetup.IsCutting ? "Ja" : "Nein";
            tabelData[9, 0] = "Biegungen";
            // Shows one less than the sequence count, so 5 entries give 4.
            tabelData[9, 1] = (p.Sequence.Count - 1).ToString();
            tabelData[10, 0] = "Stückzahl";
            tabelData[10, 1] = p.NumberOfPieces.ToString();
            for (var i = 0; i < tabelData.GetLength(0); i++)
            {
                // Only the first two rows, material and thickness, are bold.
                var f = i <= 1 ? boldFont : blackFont;
                g.DrawRectangle(pen, x, y + i * sizeX, sizeY / 2, sizeX);
                g.DrawRectangle(pen, x + sizeY / 2, y + i * sizeX, sizeY / 2, sizeX);
                g.DrawString(tabelData[i, 0], f, XBrushes.Black,
                    new XRect(x + 5, y + i * sizeX + 2, sizeY / 2 - 10, sizeX), XStringFormats.TopLeft);
                g.DrawString(tabelData[i, 1], f, XBrushes.Black,
                    new XRect(x + sizeY / 2 + 5, y + i * sizeX + 2, sizeY / 2 - 10, sizeX), XStringFormats.TopLeft);
            }

            // Generate QR Code
            using var qrGenerator = new QRCodeGenerator();
            // The code holds only the file name, not the full path, at error correction level Q.
            using var qrCodeData = qrGenerator.CreateQrCode(Path.GetFileName(profile.FullName),
                QRCodeGenerator.ECCLevel.Q);
            using var qrCode = new PngByteQRCode(qrCodeData);
            var tmpQRFile = Path.Combine(Path.GetTempPath(), "qrcode.png");
            // Each module becomes 5 by 5 pixels; the PNG bytes pass through a fixed-name file in
            // the temp folder, which XImage.FromFile reads before it is deleted.
            var qrCodeImage = qrCode.GetGraphic(5, true);

            using var qrMs = new MemoryStream(qrCodeImage);
            var bitmapQR = System.Drawing.Image.FromStream(qrMs);
            bitmapQR.Save(tmpQRFile);

            var xImageQR = XImage.FromFile(tmpQRFile);
            // Placed one margin right of the table (30 + 350 + 30 = 410), level with its third row
            // at y=132, 120 by 120 points.
            g.DrawImage(xImageQR, x + sizeY + margin, y + 2 * sizeX, 120, 120);
            File.Delete(tmpQRFile);

            // Notes
            g.DrawString("Notizen:", blackFont, XBrushes.Black, new XRect(margin, margin + 260, width, 10),
                XStringFormats.TopLeft);
            g.DrawRectangle(pen, margin, margin + 275, width, 90);

            // Profile draw
            var sizeYd = width / bmp.Width;
            g.DrawString("Zeichnung:", blackFont, XBrushes.Black, new XRect(margin, margin + height / 2 - 15, width, 10),
                XStringFormats.TopLeft);
            // The frame covers the lower half of the printable area, starting at 30 + 782 / 2 =
            // 421 on A4; the image is inset by one point.
            g.DrawRectangle(pen, margin, margin + height / 2, width, height / 2);
            g.DrawImage(xImageChart, margin + 1, margin + height / 2 + 1, bmp.Width * sizeYd - 2, bmp.Height * sizeYd);

            // Save in package
            var pdfFile = profile.FullName.Replace(".profile", ".pdf");
            doc.Save(GetUniqueFileName(pdfFile));
            manager.Show("PDF Created", "File '" + pdfFile + "' created!", NotificationType.Success);
        }
        catch
        {
            manager.Show("PDF Error", "Error creating PDF file!", NotificationType.Error);
        }
    }

    /// <summary>
    /// Returns the path unchanged if no file exists there; otherwise it inserts " (n)" before the
    /// extension, counting n up from 1 until a name is free, so with A.pdf and A (1).pdf present
    /// the result is A (2).pdf.
    /// </summary>
    private string GetUniqueFileName(string fullPath)
    {
        if (!File.Exists(fullPath))
            return fullPath;

        string directory = Path.GetDirectoryName(fullPath);
        string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fullPath);
        string extension = Path.GetExtension(fullPath);

        int counter = 1;
        string newFileName;

        do
        {
            var newName = $"{fileNameWithoutExtension} ({counter}){extension}";
            newFileName = Path.Combine(directory, newName);
            counter++;
        } while (File.Exists(newFileName));

        return newFileName;
    }
}

/// <summary>
/// Serves every requested family from the Roboto files, so the Verdana fonts asked for in CreatePdf
/// are drawn as Roboto.
/// </summary>
internal class MyFontResolver : IFontResolver
{
    public string DefaultFontName => "Roboto";

    public byte[] GetFont(string faceName)
    {
        var fontName = faceName + ".ttf";

        // Loads the TTF from the Fonts folder of the Seltevik.Resources assembly through a WPF
        // pack URI and copies the whole stream into the byte array PdfSharpCore expects.
        var uri = new Uri($"pack://application:,,,/Seltevik.Resources;component/Fonts/{fontName}",
            UriKind.RelativeOrAbsolute);
        var resourceInfo = Application.GetResourceStream(uri);

        using Stream stream = resourceInfo.Stream;
        using var mem = new MemoryStream();
        stream.CopyTo(mem);

        var data = mem.ToArray();

        return data;
    }

    /// <summary>
    /// The family name is ignored; the bold and italic flags alone pick one of four faces, such as
    /// Roboto-BoldItalic, which GetFont turns into Roboto-BoldItalic.ttf.
    /// </summary>
    public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
    {
        string face;
        if (isBold && isItalic)
            face = "BoldItalic";
        else if (isBold)
            face = "Bold";
        else if (isItalic)
            face = "Italic";
        else
            face = "Regular";

        return new FontResolverInfo($"Roboto-" + face);
    }
}
