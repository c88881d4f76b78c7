using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

namespace Assets.Scripts.Tools
{
    /// <summary>
    /// Saves go to the persistent data folder as &lt;fileName&gt;.sav using BinaryFormatter. The
    /// saved object's type must be marked Serializable.
    /// </summary>
    public static class StateSerializer
    {
        /// <summary>
        /// Serializes the object in the persistent data folder.
        /// </summary>
        /// <param name="data">The object you want to serialize.</param>
        /// <param name="fileName">The filename that you want to save as.</param>
        public static void SaveData(object data, string fileName)
        {
            string destination = Application.persistentDataPath + "/" + fileName + ".sav";
            BinaryFormatter formatter = new BinaryFormatter();

            // The old file is deleted before writing, so a failed write leaves no save at all.
            if (File.Exists(destination)) File.Delete(destination);
            FileStream file = File.Create(destination);

            formatter.Serialize(file, data);

            file.Close();
        }

        /// <summary>
        /// Deserializes the file saved in the persistent data folder and returns an object.
        /// </summary>
        /// <param name="fileName">The file you want to load from the persistent data folder without the .sav.</param>
        public static object LoadData(string fileName)
        {
            string destination = Application.persistentDataPath + "/" + fileName + ".sav";

            // File does not exist, no data has been saved yet.
            if (!File.Exists(destination))
            {
                // Null also comes back for an unreadable file, so callers must treat null as no
                // save.
                return null;
            }

            BinaryFormatter formatter = new BinaryFormatter();
            using FileStream file = File.Open(destination, FileMode.Open);

            object loadedObject;
            try
            {
                // Only SerializationException is caught. IO errors propagate to the caller.
                loadedObject = formatter.Deserialize(file);
            }
            catch (SerializationException)
            {
                // An unreadable save, such as one cut short while it was written, loads as none.
                loadedObject = null;
            }
            file.Close();

            // Return the loaded object.
            return loadedObject;
        }

        /// <summary>
        /// Does nothing when no save file exists.
        /// </summary>
        public static void RemoveSavedData(string fileName)
        {
            string destination = Application.persistentDataPath + "/" + fileName + ".sav";

            // Check if a save file exist.
            if (File.Exists(destination))
            {
                // Save game exist. delete it.
                File.Delete(destination);
                Debug.Log("Saved files removed.");
            }
        }
    }
}
