using System;
using System.Windows.Media.Imaging;

namespace RCEdit.Core
{
    /// <summary>
    /// represents an image in a scene skin
    /// </summary>
    public class SkinImage: Symbol
    {
        private string _Type;
        private string _Key;
        private bool _NoProcess;

        /// <summary>
        /// create object
        /// </summary>
        /// <param name="type">type of image</param>
        /// <param name="key">mapping key</param>
        /// <param name="path">source path of image</param>
        /// <param name="noProcess">when true, image will not be loaded because it will not be used (but entry will be kept for export)</param>
        public SkinImage(string type, string key, string path, bool noProcess) : base(null, path, path)
        {
            // Name and FileName both start as the full path. Name is cut to the part after the
            // last directory separator, so dir\a.png gives a.png; without a separator Name stays
            // the full path.
            if (null != path)
            {
                int sepPos = path.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                if (sepPos > -1)
                    this.Name = path.Substring(sepPos + 1);

                if (!noProcess)
                    this.Picture = new BitmapImage(new Uri(path));
            }
            this.Type = type;
            this.Key = key;
            this.NoProcess = noProcess;
        }

        /// <summary>
        /// type of image
        /// </summary>
        public string Type
        {
            get { return _Type; }
            private set { _Type = value; }
        }

        /// <summary>
        /// key used for mapping
        /// </summary>
        public string Key
        {
            get { return _Key; }
            private set { _Key = value; }
        }

        /// <summary>
        /// when true, image will not be loaded because it will not be used (but entry will be kept for export)
        /// </summary>
        public bool NoProcess
        {
            get { return _NoProcess; }
            set { _NoProcess = value; }
        }

    }
}
