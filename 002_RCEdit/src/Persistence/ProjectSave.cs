using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using log4net;
using RCEdit.Core;

namespace RCEdit.Persistence
{
    /// <summary>
    /// Stores a project in the binary form ProjectLoad reads: to a project file or to the user
    /// data of the ETS device.
    /// </summary>
    public class ProjectSave
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ProjectSave));

        /// <summary>
        /// Save the internal project model to a file and clear its modified flag. The project
        /// takes the current device parameter values first, which ProjectLoad writes back to the
        /// device. The project is serialized completely before the file is written, so a failure
        /// leaves an existing file as it was.
        /// </summary>
        public void Save(Project project, string filename)
        {
            project.ReadEtsParameters();
            using (MemoryStream data = new MemoryStream())
            {
                Serialize(project, data);
                File.WriteAllBytes(filename, data.ToArray());
            }
            project.Modifiers.Modified = false;
        }

        /// <summary>
        /// Save the internal project model to the user data of the device and clear its modified
        /// flag. The stream keeps what was stored before, so it is emptied first; it is flushed,
        /// because the device data is written back on Flush, and it is left open. The device
        /// parameter values were read into the project by the commit before (BeforeCommit).
        /// </summary>
        public void SaveToDevice(Project project, Stream userData)
        {
            if (userData.CanSeek)
            {
                userData.SetLength(0);
            }
            Serialize(project, userData);
            userData.Flush();
            project.Modifiers.Modified = false;
        }

        /// <summary>
        /// The project is stamped with the key and name of the device description first, which
        /// ProjectLoad checks when it loads the project again.
        /// </summary>
        private void Serialize(Project project, Stream stream)
        {
            project.DeviceKey = Library.Instance.ETSDevice.Key;
            project.DeviceName = Library.Instance.ETSDevice.Name;
            try
            {
                BinaryFormatter f = new BinaryFormatter();
                f.Serialize(stream, project);
            }
            catch (SerializationException e)
            {
                log.Error("Save: failed to serialize! Exception:" + e.Message);
                throw;
            }
        }
    }
}
