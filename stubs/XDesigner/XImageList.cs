// Replacement for the maker's design library, which cannot be had: written from the callers in src/.
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace XDesignerGUI
{
    /// <summary>Images looked up by key or index.</summary>
    public class XImageList
    {
        private readonly List<string> myKeys = new List<string>();
        private readonly List<Image> myImages = new List<Image>();

        public void AddFromResource(Assembly assembly, string resourceName, string key)
        {
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            using (Bitmap bmp = new Bitmap(stream))
                myImages.Add(new Bitmap(bmp));
            myKeys.Add(key);
        }

        internal int Count { get { return myImages.Count; } }

        public int IndexOf(string key) { return myKeys.IndexOf(key); }

        public Image this[int index] { get { return myImages[index]; } }
    }
}
