/*
 * Shows one page's image in a zoom window, with a title built from its page item. TargetPageItem
 * must be set before Loaded runs, because Title and ImageSource are copied from it only then and
 * do not follow later changes. ShowSystemMenuCommand only raises ShowSystemMenuRequest for the
 * view to handle.
 */
using System;
using CalroVik.Models;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Reactive.Linq;
using System.Windows.Media;
using Prism.Interactivity.InteractionRequest;

namespace CalroVik.ViewModels
{
    internal class ZoomThumbnailWindowViewModel : ViewModelBase
    {
        public ReactiveProperty<PageItem> TargetPageItem { get; private set; } = new ReactiveProperty<PageItem>();

        public ReactiveProperty<string> Title { get; private set; } = new ReactiveProperty<string>();

        public ReactiveProperty<string> ImageSource { get; private set; } = new ReactiveProperty<string>();

        public ReactiveCommand ShowSystemMenuCommand { get; private set; }

        public InteractionRequest<Notification> ShowSystemMenuRequest { get; private set; } = new InteractionRequest<Notification>();

        public ZoomThumbnailWindowViewModel()
            : base()
        {
            ShowSystemMenuCommand = new ReactiveCommand().AddTo(Disposable);
            ShowSystemMenuCommand.Subscribe(() =>
            {
                ShowSystemMenuRequest.Raise(new Notification());
            });
        }

        public override void Loaded()
        {
            base.Loaded();

            if (TargetPageItem.Value != null)
            {
                // A PDF item gets its file name plus a page label. For page 3 of report.pdf, the
                // title is "report.pdf - " followed by IDS_Details_Page formatted with 3. Other
                // types show only the file name.
                this.Title.Value = TargetPageItem.Value.Type.Value == FileType.Pdf ? 
                    string.Format("{0} - {1}", TargetPageItem.Value.FileName.Value, string.Format(Properties.Resources.IDS_Details_Page, TargetPageItem.Value.Page.Value)) : TargetPageItem.Value.FileName.Value;
                this.ImageSource.Value = TargetPageItem.Value.ImageSource.Value;
            }
        }
    }
}
