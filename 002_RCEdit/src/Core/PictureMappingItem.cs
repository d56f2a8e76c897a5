namespace RCEdit.Core
{
    /// <summary>
    /// mapping of files and ID
    /// </summary>
    public class PictureMappingItem
    {
        /// <summary>
        /// Plain holder with no validation: empty or duplicate file names and IDs are accepted, and
        /// ID stays 0 until it is set.
        /// </summary>
        private string _FileName;
        private int _Id;

        /// <summary>
        /// create object
        /// </summary>
        public PictureMappingItem()
        {
        }

        /// <summary>
        /// file name of picture
        /// </summary>
        public string FileName
        {
            get { return _FileName; }
            set { _FileName = value; }
        }

        /// <summary>
        /// id that references the picture
        /// </summary>
        public int ID
        {
            get { return _Id; }
            set { _Id = value; }
        }
    }
}
