/*
 * Reads an uploaded JPEG, PNG or BMP file into memory, decodes it with ImageTools, shrinks it to
 * fit within a given width and height, and re-encodes it in the same format. All of this happens
 * in the constructor. Afterwards GetNewImageStream hands back the encoded result. Resize works on
 * the decodedImage field, so it can only run after a decoder has filled that field.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using System.Windows.Threading;
using ImageTools;
using ImageTools.IO.Jpeg;
using ImageTools.Filtering;
using ImageTools.IO.Png;
using ImageTools.IO.Bmp;
using System.IO;

namespace MultipleImageUploader.ImageResizer
{
    public class ImageResizer
    {
        FileStream imgStream;
        ImageTools.ExtendedImage decodedImage = new ImageTools.ExtendedImage();
        ImageTools.ExtendedImage newResizedImage = new ImageTools.ExtendedImage();
        NearestNeighborResizer useNeighboor = new NearestNeighborResizer();
        MemoryStream stream = new MemoryStream();

        /// <summary>
        /// The extension must not have a leading dot ("jpg", not ".jpg") and is matched
        /// case-insensitively. A null extension throws.
        /// </summary>
        public ImageResizer(FileStream stream, int newWidth, int newHeight, string fileExtension)
        {

            byte[] buf;

            // Copies the whole file into a buffer, so decoding works on a memory stream rather
            // than on the file.
            buf = new byte[stream.Length];//declare arraysize
            stream.Read(buf, 0, buf.Length);

            MemoryStream fileMemoryStream = new MemoryStream(buf, true);

            // Any other extension matches no branch, so nothing is encoded and GetNewImageStream
            // returns an empty stream.
            if (fileExtension.ToLower() == "jpg" || fileExtension.ToLower() == "jpeg")
            {

                JpegDecoder jpegDe = new JpegDecoder();
                jpegDe.Decode(decodedImage, fileMemoryStream);

                decodedImage.SetSource(fileMemoryStream);

                // Replaces the empty newResizedImage that the field initializer created with the
                // scaled image, or with decodedImage itself if no scaling is needed.
                newResizedImage = Resize(newWidth, newHeight);

                JpegEncoder jpegEnc = new JpegEncoder();
                jpegEnc.Encode(newResizedImage, this.stream);
            }
            else if (fileExtension.ToLower() == "png")
            {
                PngDecoder pngDe = new PngDecoder();
                pngDe.Decode(decodedImage, fileMemoryStream);

                decodedImage.SetSource(fileMemoryStream);

                newResizedImage = Resize(newWidth, newHeight);

                PngEncoder pngEnc = new PngEncoder();
                pngEnc.Encode(newResizedImage, this.stream);
            }
            else if (fileExtension.ToLower() == "bmp")
            {
                BmpDecoder bmpDe = new BmpDecoder();
                bmpDe.Decode(decodedImage, fileMemoryStream);

                decodedImage.SetSource(fileMemoryStream);

                newResizedImage = Resize(newWidth, newHeight);

                BmpEncoder bmpEnc = new BmpEncoder();
                bmpEnc.Encode(newResizedImage, this.stream);
            }
            // This is the FileStream parameter, not the output field: the constructor closes the
            // caller's file stream.
            stream.Close();
            fileMemoryStream.Close();
        }

        /// <summary>
        /// Returns the stream as the encoder wrote it; it is not rewound here.
        /// </summary>
        public MemoryStream GetNewImageStream()
        {
            return this.stream;
        }
       
        /// <summary>
        /// Only shrinks, never enlarges, and keeps the aspect ratio by using the smaller of the two
        /// scale factors.
        /// </summary>
        private ExtendedImage Resize(int newWidth, int newHeight)
        {
            if (decodedImage.PixelWidth > newWidth || decodedImage.PixelHeight > newHeight)
            {
                int newIntWidth;
                int newIntHeight;
                float resizeScale = 0;
                float scaleWidth = 0;
                float scaleHeight = 0;

                // Example: a 1000x500 image with a 200x200 limit gives scaleWidth 0.2 and
                // scaleHeight 0.4. The smaller factor, 0.2, wins, so the result is 200x100.
                scaleWidth = (float)newWidth / (float)decodedImage.PixelWidth;
                scaleHeight = (float)newHeight / (float)decodedImage.PixelHeight;
                if (scaleHeight < scaleWidth)
                    resizeScale = scaleHeight; else resizeScale = scaleWidth;

                // The cast truncates, so sizes round down and the result never exceeds the limits.
                newIntWidth = (int)(decodedImage.PixelWidth * resizeScale);
                newIntHeight = (int)(decodedImage.PixelHeight * resizeScale);


                return ExtendedImage.Resize(decodedImage, newIntWidth, newIntHeight, useNeighboor);

            }
            else
            {
                // If the image already fits both limits, the decoded image is returned as is,
                // without a copy.
                return decodedImage;
            }


        }

    }
}
