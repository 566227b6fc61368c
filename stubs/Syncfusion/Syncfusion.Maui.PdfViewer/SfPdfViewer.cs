// Stand-in for the Syncfusion.Maui.PdfViewer package (not served here): keeps the document, shows its size.
using Syncfusion.Maui.Core.Internals;

namespace Syncfusion.Maui.PdfViewer;

public static class PdfViewer { }

public class SfPdfViewer : ContentView
{
    public static readonly BindableProperty DocumentSourceProperty = Prop.Create<SfPdfViewer, object>(nameof(DocumentSource), changed: v => v.LoadDocument(v.DocumentSource switch { byte[] b => new MemoryStream(b), Stream st => st, _ => Stream.Null }));
    public object DocumentSource { get => GetValue(DocumentSourceProperty); set => SetValue(DocumentSourceProperty, value); }
    public Stream? Document { get; private set; }
    /// <summary>
    /// Shows only a byte-count label; the real viewer renders the PDF pages.
    /// </summary>
    public void LoadDocument(Stream stream) { Document = stream; Content = new Label { Text = $"(document {stream.Length} o)" }; }
}
