using System.IO;
using UnityEngine;

namespace NormeNo {
    // Banner pictures kept as PNG files in the persistent data folder, found by file name.
    public static class PictureCache {
        private static string Folder {
            get { return Path.Combine(Application.persistentDataPath, "BannerPictures"); }
        }

        public static void Init() {
            Directory.CreateDirectory(Folder);
        }

        public static string GetPathByFilename(string filename) {
            var path = Path.Combine(Folder, filename);
            return File.Exists(path) ? path : null;
        }

        public static void PutTextureWithFilename(string filename, Texture2D tex) {
            Init();
            File.WriteAllBytes(Path.Combine(Folder, filename), tex.EncodeToPNG());
        }
    }
}
