// Stand-in for the RevitOLEFormat thumbnail reader, written for this project from the add-in's calls; not the original library.
// The add-in (XFamily.GetThumbnail) does:
//     var oleFile = new OLEStorageFile(path);  if (!oleFile.IsInit) return null;
//     Image thumbnail = oleFile.ThumbnailImage.GetThumbnailImage(filePath);
// and may delete the file right afterwards, so the file is read completely in the constructor and closed.
// A Revit file is an OLE compound file; its root holds the stream "RevitPreview4.0" with the preview picture as PNG
// (possibly behind a header, so the PNG signature is searched for). The compound file is read with OpenMcdf.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using OpenMcdf;

namespace RevitOLEFormat.OLEStorage
{
    /// <summary>A Revit file (.rfa/.rvt) opened as an OLE compound file to read its preview picture.</summary>
    public class OLEStorageFile
    {
        /// <summary>Name of the root stream that holds the preview picture.</summary>
        public const string PreviewStreamName = "RevitPreview4.0";

        private readonly List<string> _streamNames = new List<string>();

        /// <summary>Opens path; never throws: IsInit tells whether the file could be read and has a preview.</summary>
        public OLEStorageFile(string path)
        {
            FileName = path;
            try
            {
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    Error = new FileNotFoundException("The file does not exist.", path);
                    return;
                }

                byte[] preview = null;
                using (var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var root = RootStorage.Open(file, StorageModeFlags.None))
                {
                    foreach (var entry in root.EnumerateEntries())
                        _streamNames.Add(entry.Name);
                    if (root.TryOpenStream(PreviewStreamName, out var stream))
                    {
                        using (stream)
                        using (var copy = new MemoryStream())
                        {
                            stream.CopyTo(copy);
                            preview = copy.ToArray();
                        }
                    }
                }

                var picture = PreviewPicture.Extract(preview);
                if (picture == null)
                {
                    Error = new InvalidDataException($"The file has no \"{PreviewStreamName}\" stream with a picture.");
                    return;
                }
                ThumbnailImage = new OLEThumbnailImage(picture);
                IsInit = true;
            }
            catch (Exception ex)
            {
                // Not a compound file, unreadable, or locked.
                Error = ex;
                IsInit = false;
            }
        }

        /// <summary>The path given to the constructor.</summary>
        public string FileName { get; }

        /// <summary>True when the file is a readable compound file with a preview picture.</summary>
        public bool IsInit { get; }

        /// <summary>Why IsInit is false, or null.</summary>
        public Exception Error { get; }

        /// <summary>Names of the entries at the root of the compound file.</summary>
        public IReadOnlyList<string> StreamNames => _streamNames;

        /// <summary>The preview picture; null when IsInit is false.</summary>
        public OLEThumbnailImage ThumbnailImage { get; }
    }

    /// <summary>The preview picture of a Revit file.</summary>
    public class OLEThumbnailImage
    {
        private readonly byte[] _bytes;

        internal OLEThumbnailImage(byte[] bytes)
        {
            _bytes = bytes;
        }

        /// <summary>The encoded picture (PNG for Revit previews).</summary>
        public byte[] GetBytes() => (byte[])_bytes.Clone();

        /// <summary>
        /// Decodes the preview. When filePath is given, the picture is also saved there (JPEG for .jpg/.jpeg,
        /// BMP, GIF or PNG by extension, otherwise the stored PNG bytes), replacing any file of that name.
        /// The returned image does not depend on any open stream.
        /// </summary>
        public Image GetThumbnailImage(string filePath = null)
        {
            Bitmap image;
            using (var stream = new MemoryStream(_bytes, false))
            using (var decoded = Image.FromStream(stream))
            {
                image = new Bitmap(decoded);
            }

            if (!string.IsNullOrEmpty(filePath))
                Save(image, filePath);
            return image;
        }

        private void Save(Bitmap image, string filePath)
        {
            var directory = Path.GetDirectoryName(Path.GetFullPath(filePath));
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);

            switch (Path.GetExtension(filePath).ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg":
                    // JPEG has no transparency: flatten onto white first.
                    using (var flat = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb))
                    {
                        using (var g = Graphics.FromImage(flat))
                        {
                            g.Clear(Color.White);
                            g.DrawImage(image, 0, 0, image.Width, image.Height);
                        }
                        flat.Save(filePath, ImageFormat.Jpeg);
                    }
                    break;
                case ".bmp":
                    image.Save(filePath, ImageFormat.Bmp);
                    break;
                case ".gif":
                    image.Save(filePath, ImageFormat.Gif);
                    break;
                default:
                    if (PreviewPicture.IsPng(_bytes, 0))
                        File.WriteAllBytes(filePath, _bytes);
                    else
                        image.Save(filePath, ImageFormat.Png);
                    break;
            }
        }
    }

    internal static class PreviewPicture
    {
        private static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        /// <summary>The picture bytes in a preview stream: from the PNG signature on, or the whole stream when it is
        /// another picture format GDI+ knows (JPEG, BMP, GIF); null when there is none.</summary>
        public static byte[] Extract(byte[] stream)
        {
            if (stream == null || stream.Length == 0)
                return null;
            for (var i = 0; i + PngSignature.Length <= stream.Length; i++)
            {
                if (IsPng(stream, i))
                {
                    if (i == 0)
                        return stream;
                    var picture = new byte[stream.Length - i];
                    Buffer.BlockCopy(stream, i, picture, 0, picture.Length);
                    return picture;
                }
            }
            var isJpeg = stream.Length > 3 && stream[0] == 0xFF && stream[1] == 0xD8;
            var isBmp = stream.Length > 2 && stream[0] == (byte)'B' && stream[1] == (byte)'M';
            var isGif = stream.Length > 3 && stream[0] == (byte)'G' && stream[1] == (byte)'I' && stream[2] == (byte)'F';
            return isJpeg || isBmp || isGif ? stream : null;
        }

        public static bool IsPng(byte[] bytes, int offset)
        {
            if (bytes.Length - offset < PngSignature.Length)
                return false;
            for (var j = 0; j < PngSignature.Length; j++)
            {
                if (bytes[offset + j] != PngSignature[j])
                    return false;
            }
            return true;
        }
    }
}
