/*
 * Holds the slideshow's shared static state and file work: the folder and per-row text from the
 * command line, and imagesAll, the play list MainWindow indexes into. fillImages scans the folder
 * newest first and appends only paths not yet in imagesAll, so earlier entries keep their
 * positions and nothing is removed. loadImg reads one file, shrinks it by DPI and returns it
 * re-encoded as JPEG in memory.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Linq;
using System.IO;
using System.Windows;
using System;
using System.Diagnostics;
using System.Threading;

using System.Windows.Media;

namespace Kioskl
{
    class GlobalVars
    {
        public static string imageFolder;
        public static string imagesPerRow;
        public static string[] supportedTypes =
            new string[] { ".jpg", ".png", ".bmp" };
        public static List<string> images = new List<string>();
        public static List<string> imagesAll = new List<string>();

        //https://stackoverflow.com/questions/27271/c-sharp-opening-an-image-in-readwrite-mode
        public static BitmapImage loadImg(string img, int targetDpi)
        {
            BitmapImage image = null;

            // Up to three attempts; a failed open or decode waits 500 ms before the next, and
            // after three failures null is returned.
            for (int i = 0; i < 3; i++)
            {
                FileStream stream = null;
                try
                {
                    stream = File.Open(img, FileMode.Open, FileAccess.Read);

                    var bitdecoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);

                    //to read current image Dpi
                    BitmapFrame bmpFrm = bitdecoder.Frames[0];

                    // Scale is targetDpi over the file's horizontal DPI, used for both axes: a
                    // 96-dpi 1200 x 900 picture at 32 dpi scales by 1/3 to 400 x 300 pixels, while
                    // a 24-dpi file gives 4/3, capped to 1.
                    double newScale = targetDpi / bmpFrm.DpiX;

                    //limit the scale to 1, so no scal up, only scale down
                    if (newScale > 1)
                        newScale = 1;

                    //Perform dpi scaling
                    var bmpScaled = new TransformedBitmap(bmpFrm, new ScaleTransform(newScale, newScale, 0, 0));

                    //encode back
                    BitmapFrame newFrame = BitmapFrame.Create(bmpScaled);
                    JpegBitmapEncoder encoder = new JpegBitmapEncoder();

                    MemoryStream ms = new MemoryStream();
                    image = new BitmapImage();
                    encoder.Frames.Add(newFrame);
                    encoder.Save(ms);

                    image.BeginInit();
                    // The BitmapImage reads its own copy of the encoded bytes, so closing ms
                    // afterwards does not affect it.
                    image.StreamSource = new MemoryStream(ms.ToArray());
                    image.EndInit();
                    ms.Close();
                    stream.Close();

                    if (image != null) break;
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("Ex:" + ex);
                    // A failed attempt leaves no half-built image behind and releases the file.
                    image = null;
                    stream?.Close();
                    Thread.Sleep(500);
                }
            }

            return image;
        }

        public static bool isSupportedType(string file)
        {
            // Case-insensitive, so .JPG matches; a name with no extension gives an empty string
            // and is rejected.
            string ext = Path.GetExtension(file);
            return supportedTypes.Contains(ext.ToLower());
        }

        public static string[] getFilesSorted()
        {
            List<string> sortedFileList = new List<string>();
            DirectoryInfo directory = new DirectoryInfo(imageFolder);
            var files = directory.GetFileSystemInfos();
            // Oldest first by creation time; inserting each match at the front below reverses
            // this, so files created A, B, C come out as C, B, A.
            var orderedFiles = files.OrderBy(f => f.CreationTime);

            foreach (var file in orderedFiles)
            {
                string fileName = file.FullName;

                if (isSupportedType(fileName))
                {
                    sortedFileList.Insert(0, fileName);
                }
            }
            return sortedFileList.ToArray();
        }

        public static void fillImages() {

            // With imagesAll holding C, B, A and new files D then E, E and D are appended in that
            // order, giving C, B, A, E, D.
            string[] files = GlobalVars.getFilesSorted();            

            foreach (string f in files) {
                if(imagesAll.Contains(f) == false) {
                    images.Add(f);
                }
            }

            GlobalVars.imagesAll.AddRange(GlobalVars.images);
            GlobalVars.images.Clear();


        }
    }

}
