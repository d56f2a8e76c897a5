// Stand-in for the converter's RoomControllerPath used by RCEdit: where the generator's files are and where the binaries go.
namespace IconConverter
{
    public class RoomControllerPath
    {
        public RoomControllerPath(string output, string menuFile, string pictureDir, string pictureMappingDir,
            string textDir, string communicationObjectsDir, string szenariosFile, string alarmDir,
            string globalDataDir, string timingDir, string convertedPicturesDir, string usedLanguagesFile)
        {
            Output = output;
            MenuFile = menuFile;
            PictureDir = pictureDir;
            PictureMappingDir = pictureMappingDir;
            TextDir = textDir;
            CommunicationObjectsDir = communicationObjectsDir;
            SzenariosFile = szenariosFile;
            AlarmDir = alarmDir;
            GlobalDataDir = globalDataDir;
            TimingDir = timingDir;
            ConvertedPicturesDir = convertedPicturesDir;
            UsedLanguagesFile = usedLanguagesFile;
        }

        // The Bin folder that receives the binaries.
        public string Output { get; private set; }
        public string MenuFile { get; private set; }
        // Base folder of the picture names in PictureMapping.xml.
        public string PictureDir { get; private set; }
        public string PictureMappingDir { get; private set; }
        public string TextDir { get; private set; }
        public string CommunicationObjectsDir { get; private set; }
        public string SzenariosFile { get; private set; }
        public string AlarmDir { get; private set; }
        public string GlobalDataDir { get; private set; }
        public string TimingDir { get; private set; }
        // Receives one <id>.raw per picture from ProcessPictures.
        public string ConvertedPicturesDir { get; private set; }
        public string UsedLanguagesFile { get; private set; }
    }
}
