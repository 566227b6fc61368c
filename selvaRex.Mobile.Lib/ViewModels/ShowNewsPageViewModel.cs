/*
 * Shows one news article looked up by a Guid page parameter, lets the user like or unlike it, and
 * exports it as a PDF to share. ApplyParameters loads the article and copies its like flag into
 * IsLikeIt. LikeIt keeps that flag in step with the model after the repository call succeeds.
 * ShareDocument builds a Word document from the cached image, title, optional author and HTML
 * content, converts it to PDF in the documents folder and passes the file to the system share
 * sheet.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Services;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocIORenderer;
using Syncfusion.OfficeChart;
using System.Diagnostics.CodeAnalysis;

namespace selvaRex.Mobile.Lib.ViewModels
{
    public partial class ShowNewsPageViewModel : AppViewModelBase
    {
        [ObservableProperty]
        private NewsModel model;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsNotLikeIt))]
        private bool isLikeIt;

        /// <summary>
        /// Returns void, so callers cannot await the load; a lookup failure only changes the title
        /// to the not-found text.
        /// </summary>
        public override async void ApplyParameters()
        {
            if (Guid.TryParse(Param.ToString(), out Guid id))
            {
                try
                {
                    Model = await Repositories.News.Get(Session.CurrentSubscription?.Id, id);
                    // A null model counts as not liked.
                    IsLikeIt = Model?.Likeit == true;
                    Title = Model?.Title?.ToString();
                }
                catch (Exception)
                {
                    Title = "Article introuvable!";
                }
            }
            else
            {
                Title = "Article introuvable!";
            }
        }

        public FlyoutBehavior FlyoutBehavior { get; set; }

        /// <summary>
        /// Raised again on each IsLikeIt change through NotifyPropertyChangedFor, so bindings to
        /// both stay in step.
        /// </summary>
        public bool IsNotLikeIt => !IsLikeIt;

        [RelayCommand]
        private async void LikeIt(string value)
        {
            try
            {
                // The command parameter is a string such as "true" or "false"; any other value
                // makes bool.Parse throw into the catch, leaving the like state unchanged.
                var like = bool.Parse(value);
                await Repositories.News.LikeIt(Session.CurrentSubscription?.Id, Model.UId, like);
                // Model and property change only after the server call returns, so a failed call
                // keeps the old like state.
                Model.Likeit = IsLikeIt = like;
            }
            catch (Exception)
            {
                System.Diagnostics.Debugger.Break();
            }
        }

        public override void OnInitialized()
        {
            // Without a subscription the flyout menu is disabled.
            FlyoutBehavior = Session.CurrentSubscription == null ? FlyoutBehavior.Disabled : FlyoutBehavior.Flyout;
            base.OnInitialized();
        }

        [RelayCommand]
        private async Task ShareDocument()
        {
            if (Model == null)
            {
                return;
            }
            // The image is read from the local news cache, under the file name the repository
            // derives from the article's UId.
            var img = await StorageService.ReadAllBytesAsync("news", Repositories.News.GetImgFileName(Model.UId));

            using WordDocument document = new WordDocument();

            IWSection section = document.AddSection();

            IWParagraph paragraph = section.AddParagraph();
            var picture = paragraph.AppendPicture(img);
            picture.HorizontalAlignment = ShapeHorizontalAlignment.Center;
            // Fixed at 500 by 200 whatever the image's own aspect ratio.
            picture.Width = 500.0f;
            picture.Height = 200.0f;

            var title = section.AddParagraph().AppendText(Model.Title.ToString());
            title.CharacterFormat.Bold = true;
            title.CharacterFormat.FontSize = 14f;

            if (Model.Author != null)
            {
                var author = section.AddParagraph().AppendText(Model.Author.ToString());
                author.CharacterFormat.Bold = true;
                author.CharacterFormat.FontSize = 10f;
            }
            // Blank paragraph separating the header from the HTML body.
            section.AddParagraph();
            section.AddParagraph()
                .AppendHTML(Model.Content.ToString());

            //Instantiation of DocIORenderer for Word to PDF conversion
            DocIORenderer render = new DocIORenderer()
            {
                //Setting ScalingMode for chart handling, default value as 96 dpi
                Settings = { ChartRenderingOptions = { ScalingMode = ScalingMode.Normal, ImageFormat = ExportImageFormat.Jpeg }, OptimizeIdenticalImages = true }
            };

            //Converting Word document into PDF document.
            Syncfusion.Pdf.PdfDocument pdfDocument = render.ConvertToPDF(document);

            //Disposing DocIORenderer instance
            render.Dispose();

            //Dispose the WordDocument instance
            document.Dispose();

            //Saving the PDF file
            string filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Model.Title.ToString().ValidFileName() + ".pdf");
            // FileMode.Create overwrites an earlier export of an article with the same title.
            using (var fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
            {
                pdfDocument.Save(fs);
                pdfDocument.Close();
            }

            ShareFile shareFile = new ShareFile(filename, "application/pdf") { FileName = Path.GetFileName(filename) };

            await Share.Default.RequestAsync(new ShareFileRequest
            {
                Title = Model.ToString(),
                File = shareFile
            });
        }
    }
}
