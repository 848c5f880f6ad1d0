/*
 * Keeps one shared instance holding the list of page items and the list of selected ones, and
 * builds page items from a file path. GeneratePageItems makes one item per page for a PDF, each
 * with its page size and a matched media id, and a single item for a JPEG or TIFF, filled with
 * pixel size, resolution and orientation and a media id matched from its physical size. All items
 * from one call share one id; any other file type or a failed read throws and returns no items.
 */
using CalroVik.Commons;
using CalroVik.Utils;
using Newtonsoft.Json;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Windows;

namespace CalroVik.Models
{
    /// <summary>
    /// ページアイテムマネージャークラス(シングルトンパターン)
    /// </summary>
    internal class PageItemManager
    {
        private static PageItemManager instance;

        /// <summary>
        /// 唯一のインスタンス
        /// </summary>
        public static PageItemManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PageItemManager();
                }
                return instance;
            }

            // The setter can replace the instance or set it to null, after which the next read
            // creates a new empty one.
            set
            {
                instance = value;
            }
        }

        /// <summary>
        /// ページアイテム一覧
        /// </summary>
        public ReactiveCollection<PageItem> PageItemCollection { get; private set; } = new ReactiveCollection<PageItem>();
        /// <summary>
        /// 選択中のページアイテム一覧
        /// </summary>
        public ReactiveCollection<PageItem> SelectedPageItems { get; private set; } = new ReactiveCollection<PageItem>();


        /// <summary>
        /// シングルトンパターンのため、プライベートメソッドに変更
        /// </summary>
        private PageItemManager()
        {
        }

        /// <summary>
        /// プリントリストアイテム生成
        /// </summary>
        /// <param name="filePath">プリントファイルパス</param>
        /// <returns></returns>
        public static List<PageItem> GeneratePageItems(string filePath)
        {
            var newPageItemList = new List<PageItem>();

            var type = filePath.GetFileType();
            Guid id = Guid.NewGuid();
            if (type == FileType.Pdf)
            {
                // ページ数カウントと変換後のファイルサイズの取得を目的としています。
                var pdfDoc = new PdfDoc(filePath);
                try
                {
                    // The document is locked for the page reads and unlocked in finally whether
                    // reading succeeded or threw.
                    if (!pdfDoc.Lock())
                    {
                        throw new Exception(string.Format("pdfDoc.Lock [{0}]", filePath));
                    }

                    var pageCount = pdfDoc.GetNumPages();
                    for (var i = 0; i < pageCount; ++i)
                    {
                        var size = pdfDoc.GetPageSize(i);
                        // An empty page size stops the whole file; no items from it are returned.
                        if (size.IsEmpty)
                        {
                            throw new Exception(string.Format("pdfDoc.GetPageSize [{0}] page={1}", filePath, i));
                        }

                        MediaId mediaId = size.GetMatchedMediaId();
                        // Page numbers start at 1; each page keeps its PDF size and the media id
                        // matched from it.
                        newPageItemList.Add(new PageItem(id, filePath, null, i + 1, mediaId, size, PageItem.ImageState.WIP));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    pdfDoc.Unlock();
                }
            }
            else if (type == FileType.Jpeg || type == FileType.Tiff)
            {
                // An image is a single item with page 0; its size and media id are filled in after
                // it is added to the list.
                var currentPageItem = new PageItem(id, filePath, null, 0);
                currentPageItem.ImageStatus.Value = PageItem.ImageState.WIP;
                newPageItemList.Add(currentPageItem);

                if (!ImageUtil.GetImageSize(filePath, out Size size, out double dpiX, out double dpiY, out UInt16 resolutionUnit, out UInt16 Orientation))
                {
                    throw new Exception(String.Format("GetImageSize [{0}]", filePath));
                }
                currentPageItem.ImageInfo.OrgSize = size;
                currentPageItem.ImageInfo.DpiX = dpiX;
                currentPageItem.ImageInfo.DpiY = dpiY;
                // Resolution unit 3 is read as dots per centimetre, any other value as dots per
                // inch.
                currentPageItem.ImageInfo.ResolutionUnit = (resolutionUnit == 3) ? PageItem.ImageInformation.ResolutionUnitType.DotPerCentimeter : PageItem.ImageInformation.ResolutionUnitType.DotPerInch;
                currentPageItem.ImageInfo.Orientation = Orientation;
                // Pixels divided by DPI give inches, converted to millimetres to match a media
                // size. Example: 2480 px at 300 DPI is about 8.27 in, about 210 mm.
                decimal pageWidth = LengthConvertUtil.GetMillimeterValueFromInch((decimal)currentPageItem.ImageInfo.OrgSize.Width / (decimal)currentPageItem.ImageInfo.DpiX);
                decimal pageHeight = LengthConvertUtil.GetMillimeterValueFromInch((decimal)currentPageItem.ImageInfo.OrgSize.Height / (decimal)currentPageItem.ImageInfo.DpiY);
                var mediaId = new Size((double)pageWidth, (double)pageHeight).GetMatchedMediaId();
                currentPageItem.MediaId.Value = mediaId;
            }
            else
            {
                throw new Exception();
            }

            return newPageItemList;
        }
    }
}
