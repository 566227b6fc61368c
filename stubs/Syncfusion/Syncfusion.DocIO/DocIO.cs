// Stand-in for the Syncfusion DocIO, DocIORenderer and Pdf packages (not served here): a Word document is a list of
// text paragraphs (read from a .docx's word/document.xml); ConvertToPDF writes them into a plain text PDF.
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Syncfusion.DocIO.DLS;
using Syncfusion.OfficeChart;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.DocIO
{
    public enum FormatType { Automatic, Doc, Docx, Rtf, Txt, Html }
}

namespace Syncfusion.OfficeChart
{
    public enum ScalingMode { Normal, Best }
    public enum ExportImageFormat { Png, Jpeg }
}

namespace Syncfusion.Pdf.Barcode
{
    internal static class BarcodeNamespace { }
}

namespace Syncfusion.DocIO.DLS
{
    public enum ShapeHorizontalAlignment { None, Left, Center, Right, Inside, Outside }

    public class WCharacterFormat { public bool Bold { get; set; } public float FontSize { get; set; } }
    public interface IWTextRange { WCharacterFormat CharacterFormat { get; } }
    public interface IWPicture { ShapeHorizontalAlignment HorizontalAlignment { get; set; } float Width { get; set; } float Height { get; set; } }
    public interface IWSection { IWParagraph AddParagraph(); }
    public interface IWParagraph { IWPicture AppendPicture(byte[] imageBytes); IWTextRange AppendText(string text); void AppendHTML(string html); }

    class TextRange : IWTextRange { public WCharacterFormat CharacterFormat { get; } = new(); }
    class Picture : IWPicture { public ShapeHorizontalAlignment HorizontalAlignment { get; set; } public float Width { get; set; } public float Height { get; set; } }

    class Paragraph : IWParagraph
    {
        public readonly StringBuilder Text = new();
        /// <summary>
        /// In this stub a picture only adds the text [image] to the paragraph and the returned
        /// picture's size and alignment change nothing, whereas Syncfusion embeds the image in the
        /// document.
        /// </summary>
        public IWPicture AppendPicture(byte[] imageBytes) { Text.Append("[image]"); return new Picture(); }
        public IWTextRange AppendText(string text) { Text.Append(text); return new TextRange(); }
        /// <summary>
        /// This stub drops all markup, keeping decoded text with a line break for br and closing p,
        /// div and li tags, whereas Syncfusion imports the HTML with its formatting.
        /// </summary>
        public void AppendHTML(string html) => Text.Append(WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html ?? "", @"<(br|/p|/div|/li)[^>]*>", "\n", RegexOptions.IgnoreCase), "<[^>]+>", "")));
    }

    class Section : IWSection
    {
        public readonly List<Paragraph> Paragraphs = new();
        public IWParagraph AddParagraph() { var p = new Paragraph(); Paragraphs.Add(p); return p; }
    }

    public class WordDocument : IDisposable
    {
        readonly List<Section> sections = new();

        public WordDocument() { }

        /// <summary>
        /// The format argument is ignored here, and only the plain text of each paragraph in
        /// word/document.xml is kept, unlike Syncfusion, which loads the full document.
        /// </summary>
        public WordDocument(Stream stream, Syncfusion.DocIO.FormatType type)
        {
            var section = (Section)AddSection();
            try
            {
                using var zip = new ZipArchive(stream, ZipArchiveMode.Read, true);
                using var xml = zip.GetEntry("word/document.xml")!.Open();
                XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
                foreach (var p in XDocument.Load(xml).Descendants(w + "p"))
                    section.AddParagraph().AppendText(string.Concat(p.Descendants(w + "t").Select(t => t.Value)));
            }
            catch (Exception e) when (e is InvalidDataException or NullReferenceException or System.Xml.XmlException) { }
        }

        public IWSection AddSection() { var s = new Section(); sections.Add(s); return s; }
        internal IEnumerable<string> Lines => sections.SelectMany(s => s.Paragraphs).SelectMany(p => p.Text.ToString().Split('\n'));
        public void Close() { }
        public void Dispose() { }
    }
}

namespace Syncfusion.DocIORenderer
{
    public class ChartRenderingOptions { public ScalingMode ScalingMode { get; set; } public ExportImageFormat ImageFormat { get; set; } }
    public class DocIORendererSettings { public ChartRenderingOptions ChartRenderingOptions { get; } = new(); public bool OptimizeIdenticalImages { get; set; } }

    public class DocIORenderer : IDisposable
    {
        public DocIORendererSettings Settings { get; } = new();

        /// <summary>
        /// Renderer settings are ignored in this stub: the PDF holds only plain text lines, cut at
        /// 90 characters and 60 lines per page, unlike Syncfusion's laid-out rendering.
        /// </summary>
        public PdfDocument ConvertToPDF(WordDocument document)
        {
            var pdf = new PdfDocument();
            var page = pdf.Pages.Add();
            foreach (var line in document.Lines.SelectMany(Wrap))
            {
                if (page.Lines.Count >= 60) page = pdf.Pages.Add();
                page.Lines.Add(line);
            }
            return pdf;
        }

        static IEnumerable<string> Wrap(string line)
        {
            for (var i = 0; i < line.Length; i += 90) yield return line.Substring(i, Math.Min(90, line.Length - i));
            if (line.Length == 0) yield return "";
        }

        public void Dispose() { }
    }
}

namespace Syncfusion.Pdf.Graphics
{
    public abstract class PdfImage { }

    public class PdfBitmap : PdfImage
    {
        public byte[] Data { get; }
        public PdfBitmap(Stream stream) { using var m = new MemoryStream(); stream.CopyTo(m); Data = m.ToArray(); }
    }

    public class PdfGraphics
    {
        internal readonly List<string> Lines = new();
        /// <summary>
        /// This stub ignores the image and position and only adds an [image] text line, unlike
        /// Syncfusion, which draws the bitmap.
        /// </summary>
        public void DrawImage(PdfImage image, float x, float y) => Lines.Add("[image]");
    }
}

namespace Syncfusion.Pdf
{
    public class PdfPage
    {
        public PdfGraphics Graphics { get; } = new();
        internal List<string> Lines => Graphics.Lines;
    }

    public class PdfPageCollection : List<PdfPage>
    {
        public new PdfPage Add() { var p = new PdfPage(); base.Add(p); return p; }
    }

    // Writes a PDF 1.4 file: one page per PdfPage, its lines in Helvetica.
    public class PdfDocument : IDisposable
    {
        public PdfPageCollection Pages { get; } = new();

        public void Save(Stream stream)
        {
            var latin = Encoding.Latin1;
            var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", "", "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>" };
            var kids = new List<string>();
            foreach (var page in Pages)
            {
                var text = new StringBuilder("BT /F1 11 Tf 14 TL 40 800 Td\n");
                foreach (var line in page.Lines)
                    text.Append('(').Append(new string(line.Select(c => c > 255 ? '?' : c).ToArray()).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*\n");
                text.Append("ET");
                objects.Add($"<< /Length {latin.GetByteCount(text.ToString())} >>\nstream\n{text}\nendstream");
                objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {objects.Count} 0 R >>");
                kids.Add($"{objects.Count} 0 R");
            }
            objects[1] = $"<< /Type /Pages /Kids [{string.Join(" ", kids)}] /Count {kids.Count} >>";
            var body = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Count; i++)
            {
                offsets.Add(latin.GetByteCount(body.ToString()));
                body.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            var xref = latin.GetByteCount(body.ToString());
            body.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            foreach (var o in offsets) body.Append($"{o:D10} 00000 n \n");
            body.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            var bytes = latin.GetBytes(body.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Close() { }
        public void Close(bool completely) { }
        public void Dispose() { }
    }
}
