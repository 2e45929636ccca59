using System;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Processing;

namespace Informes
{
    /// <summary>
    /// Building image and plan: a copy sized for the certificate, and its base64 text.
    /// </summary>
    public static class ImageProcessor
    {
        private const int AnchoMaximo = 800;
        private const int AltoMaximo = 600;

        /// <summary>
        /// The image as JPEG, in base64.
        /// </summary>
        public static string ToBase64String(string path)
        {
            using var image = Image.Load(path);
            using var stream = new MemoryStream();
            image.SaveAsJpeg(stream);
            return Convert.ToBase64String(stream.ToArray());
        }

        /// <summary>
        /// Saves a copy that fits in 800 x 600, keeping its proportions; smaller images keep their
        /// size. The format follows the destination's extension.
        /// </summary>
        public static void ImageResize(string origen, string destino)
        {
            using var image = Image.Load(origen);
            if (image.Width > AnchoMaximo || image.Height > AltoMaximo)
                image.Mutate(x => x.Resize(new ResizeOptions { Mode = ResizeMode.Max, Size = new Size(AnchoMaximo, AltoMaximo) }));
            image.Save(destino);
        }
    }
}
