using CalroVik.Commons;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace CalroVik.Models
{
    /// <summary>
    /// ページアイテムファイル情報クラス
    /// </summary>
    internal class PageItemFileInfo
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PageItemFileInfo() {}
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="imageSource"></param>
        /// <param name="pageCount"></param>
        /// <param name="lastWriteTime"></param>
        public PageItemFileInfo(string fileName, string imageSource, int pageCount, DateTime lastWriteTime)
        {
            this.FileName = fileName;
            this.ImageSource = imageSource;
            this.PageCount = pageCount;
            this.LastWriteTime = lastWriteTime;
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="imageSource"></param>
        /// <param name="pageCount"></param>
        public PageItemFileInfo(string fileName, string imageSource, int pageCount)
        {
            this.FileName = fileName;
            this.ImageSource = imageSource;
            this.PageCount = pageCount;
            // With no timestamp given, LastWriteTime stays null.
            this.LastWriteTime = null;
        }
        /// <summary>
        /// ファイル名
        /// </summary>
        public string FileName { get; private set; }
        /// <summary>
        /// イメージファイル
        /// </summary>
        public string ImageSource { get; private set; }
        /// <summary>
        /// 最終更新日
        /// </summary>
        public DateTime? LastWriteTime { get; private set; }
        /// <summary>
        /// プレビューファイルのページ数
        /// </summary>
        public int PageCount { get; private set; }
        /// <summary>
        /// ファイルからWriteableBitmapを生成
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static WriteableBitmap CreateImageSource(String fileName)
        {
            // Null or empty paths return null instead of throwing.
            if(string.IsNullOrEmpty(fileName))
            {
                return null;
            }
            // The whole file is read into memory, so the stream can be closed without depending on
            // the bitmap keeping the file open.
            MemoryStream ms = new MemoryStream(File.ReadAllBytes(fileName));
            WriteableBitmap imageSource =new WriteableBitmap(BitmapFrame.Create(ms));
            ms.Close();

            return imageSource;
        }
    }
}
