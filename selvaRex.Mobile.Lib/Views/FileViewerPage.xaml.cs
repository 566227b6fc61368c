using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocIORenderer;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.ImageEditor;
using Syncfusion.Maui.PdfViewer;
using Syncfusion.Pdf;

namespace selvaRex.Mobile.Lib.Views;

public partial class FileViewerPage : ContentPage
{
    string _filePath;
    private string _contentType;
    SfBusyIndicator _loadingIndicator;
    public FileViewerPage(string filePath, string title, string contentType)
    {
        InitializeComponent();
        Title = title;
        _filePath = filePath;
        _contentType = contentType;

        // Globally instantiate the Busy Indicator with the settings as shown below
        _loadingIndicator = new SfBusyIndicator()
        {
            IsRunning = true,
            IsVisible = true,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            Title = "Chargement en cours...",
            TitlePlacement = BusyIndicatorTitlePlacement.Bottom,
            AnimationType = AnimationType.LinearMaterial
        };

        // Dynamically add the SfBusyIndicator to the page as shown below
        Grid grid = new Grid();
        grid.Children.Add(_loadingIndicator);
        Content = grid;
    }


    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Appelez une méthode asynchrone pour lancer le chargement du fichier
        StartLoadingFile();
    }
    private void StartLoadingFile()
    {
        _loadingIndicator.IsRunning = true;
        _loadingIndicator.IsVisible = true;
        Task.Run(async () =>
        {
            await DownloadAndDisplayFileAsync(_filePath);

        }).ContinueWith(t =>
        {
            // Cette partie du code est exécutée une fois que la méthode asynchrone est terminée
            MainThread.BeginInvokeOnMainThread(() =>
            {
                _loadingIndicator.IsRunning = false;
                _loadingIndicator.IsVisible = false;
                if (t.IsFaulted)
                    _ = Toast.Make("Impossible d'afficher le fichier", ToastDuration.Long).Show();
            });
        });
    }
    // Méthode asynchrone pour charger le fichier
    public async Task DownloadAndDisplayFileAsync(string filePath)
    {
        if (filePath.StartsWith("http", StringComparison.OrdinalIgnoreCase))
        {
            // Vérifiez si l'extension du fichier est prise en charge
            string fileExtension = Path.GetExtension(filePath).ToLower();
            if (!string.IsNullOrEmpty(fileExtension) && ".pdf.jpg.jpeg.png.webp.docx".Contains(fileExtension))
            {
                // Téléchargez le fichier depuis l'URL
                using var httpClient = new HttpClient();

                try
                {
                    var bytes = await httpClient.GetByteArrayAsync(filePath);
                    var localFilePath = Path.Combine(FileSystem.CacheDirectory, Path.GetFileName(filePath));

                    // Enregistre le fichier dans un emplacement local
                    await File.WriteAllBytesAsync(localFilePath, bytes);

                    // Affichez le fichier en fonction de son type
                    filePath = localFilePath;

                }
                catch (Exception)
                {

                    try
                    {
                        await Launcher.Default.OpenAsync(filePath);
                    }
                    finally
                    {
                        await MainThread.InvokeOnMainThreadAsync(async () => await Shell.Current.Navigation.PopAsync());

                    }
                    return;
                }
            }
            else
            {

                try
                {
                    // Ouvrez le fichier avec le lanceur par défaut
                    await Launcher.Default.OpenAsync(filePath);
                }
                finally
                {
                    await MainThread.InvokeOnMainThreadAsync(async () => await Shell.Current.Navigation.PopAsync());

                }
                return;
            }
        }
        await DisplayFileAsync(filePath);
    }

    // Méthode asynchrone pour afficher le fichier
    private async Task DisplayFileAsync(string filePath)
    {
        try
        {
            string extension = Path.GetExtension(filePath).ToLower();

            // Vérifier si l'extension est vide et tenter de la récupérer à partir du titre
            if (string.IsNullOrEmpty(extension))
            {
                extension = Path.GetExtension(Title).ToLower();
            }

            switch (extension)
            {
                case ".pdf":
                    await DisplayPdfAsync(filePath);
                    break;
                case ".jpg":
                case ".png":
                case ".jpeg":
                case ".webp":
                    await DisplayImageAsync(filePath);
                    break;
                case ".doc":
                case ".docx":
                    await DisplayWordAsync(filePath);
                    break;
                default:
                    await OpenWithLauncherAsync(filePath);
                    break;
            }
        }
        catch (Exception)
        {

            await MainThread.InvokeOnMainThreadAsync(async () => await Shell.Current.Navigation.PopAsync());
        }

    }

    private async Task DisplayPdfAsync(string filePath)
    {
        // Affichez un fichier PDF
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            var pdfViewer = new SfPdfViewer();
            var documentStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            pdfViewer.LoadDocument(documentStream);
            Content = pdfViewer;
        });
    }

    private async Task DisplayImageAsync(string filePath)
    {
        // Affichez une image

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            var sfImageEditor = new SfImageEditor
            {
                AutoGenerateToolbarItems = false,
                Source = ImageSource.FromFile(filePath),

                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill
            };

            Content = sfImageEditor;
        });
    }

    private async Task DisplayWordAsync(string filePath)
    {
        // Affichez un fichier Word
        // Use stream based approach for Word files to convert to PDF and display it
        using (FileStream inputFileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
        {
            // Charge le document Word depuis le fichier
            using WordDocument wordDocument = new WordDocument(inputFileStream, FormatType.Automatic);

            // Convertir le document Word en PDF
            using DocIORenderer renderer = new DocIORenderer();
            using PdfDocument pdfDocument = renderer.ConvertToPDF(wordDocument);
            var pdfStream = new MemoryStream();
            pdfDocument.Save(pdfStream);
            pdfStream.Position = 0;
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                //Displaying the converted PDF document
                DisplayPdfFromStream(pdfStream);
            });
        }
    }

    private void DisplayPdfFromStream(Stream pdfStream)
    {
        // Create a new PDF viewer  
        var pdfViewer = new SfPdfViewer();

        // Load the converted PDF stream
        pdfViewer.LoadDocument(pdfStream);

        // Display the PDF viewer on the page
        Content = pdfViewer;
    }

    private async Task OpenWithLauncherAsync(string filePath)
    {
        // Utiliser le lanceur de fichier pour ouvrir le fichier comme un outil tiers
        try
        {
            var cacheFilePath = Path.Combine(FileSystem.CacheDirectory, Title);
            File.Copy(_filePath, cacheFilePath, true);

            await Launcher.Default.OpenAsync(new OpenFileRequest
            {
                Title = Title,
                File = new ReadOnlyFile(cacheFilePath, _contentType as string),
            });
        }
        catch (Exception)
        {
            ToolbarItem_Clicked(null, EventArgs.Empty);
        }
        await MainThread.InvokeOnMainThreadAsync(async () => await Shell.Current.Navigation.PopAsync());
    }

    private async void ToolbarItem_Clicked(object sender, EventArgs e)
    {
        try
        {
            var cacheFilePath = Path.Combine(FileSystem.CacheDirectory, Title);
            File.Copy(_filePath, cacheFilePath, true);
            await Share.RequestAsync(new ShareFileRequest
            {
                Title = Title,
                File = new ShareFile(cacheFilePath, _contentType as string)
            });
        }
        catch (Exception)
        {
            await Toast.Make("Impossible de partager le fichier", ToastDuration.Long).Show();
        }
    }


}
