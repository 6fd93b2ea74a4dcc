using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
//you may need to add a reference to System.Xml.dll: project menu -> add reference tab
using Microsoft.Xna.Framework.Storage; //here is where StorageDevice lives
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework;



namespace SimpleSeriesPlateformer
{
    public class Save
    {
        /// <summary>
        /// XmlSerializer only writes public fields and needs a public parameterless constructor.
        /// Renaming these fields makes existing save files load with default values.
        /// </summary>
        [Serializable]
        public class SaveGameData 
        {
            public bool levelCompleted;
            public bool gatheringCompleted;

            public SaveGameData() 
            {
                levelCompleted = false;
                gatheringCompleted = false;
            }
        }

        /// <summary>
        /// Returns the gamertag of the first signed-in gamer on that controller.
        /// </summary>
        public static string NameFromPlayer(PlayerIndex player)
        {
            // Players who are not signed in all get this name, so they share a single save file.
            string playerName = "Not_Signed_In";

            foreach (SignedInGamer g in SignedInGamer.SignedInGamers)
            {
                if (g.PlayerIndex == player)
                {
                    playerName = g.Gamertag;
                    break;
                }
            }

            return playerName;
        }//NameFromPlayer

        //Save
        public static void DoSaveGame(StorageDevice device, List<SaveGameData> data, PlayerIndex idx)
        {
            String containerName = "Fendevia Series - 01 JUMP!";
            // The container is opened fresh on every call and must be disposed before another call
            // opens it again, which the using declarations do even when writing throws.
            using StorageContainer container = device.OpenContainer(containerName);

            // Get the path of the save game
            string path = Path.Combine(container.Path, NameFromPlayer(idx) + ".sav");

            // Open the file, creating it if necessary
            using FileStream stream = File.Open(path, FileMode.Create);
          

            // Convert the object to XML data and put it in the stream
            XmlSerializer serializer = new XmlSerializer(typeof(List<SaveGameData>));
            // FileMode.Create truncates any existing file, so the whole list replaces the previous
            // save.
            serializer.Serialize(stream, data);

            // Close the file
            stream.Close();

            // change: dispose the container
            container.Dispose();
        }

        public static List<SaveGameData> DoLoadGame(StorageDevice device, PlayerIndex idx)
        {
            String containerName = "Fendevia Series - 01 JUMP!";
            // Disposed at the end of the call even when reading throws.
            using StorageContainer container = device.OpenContainer(containerName);

            // Get the path of the save game
            string path = Path.Combine(container.Path, NameFromPlayer(idx) + ".sav");

            // A missing file is reported as null rather than an empty list, so callers must check
            // for null.
            if (!File.Exists(path))
            {
                // change: dispose the container later...
                if (!container.IsDisposed)
                {
                    container.Dispose();
                }
                // The container is disposed on this early return too, so the next open is not
                // blocked.
                return (null);
            }

            // Open the file
            using FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read);

            // Deserialize the data
            XmlSerializer serializer = new XmlSerializer(typeof(List<SaveGameData>));
            List<SaveGameData> data = (List<SaveGameData>)serializer.Deserialize(stream);

            // Close the file
            stream.Close();

            // change: dispose the container
            container.Dispose();

            return (data);
        }

        public static void DoCreate(StorageDevice device, PlayerIndex idx)
        {
            String containerName = "Fendevia Series - 01 JUMP!";
            StorageContainer container = device.OpenContainer(containerName);

            // Get the path of the save game
            string path = Path.Combine(container.Path, NameFromPlayer(idx) + ".sav");

            if (!File.Exists(path))
            {
                // This creates an empty file that DoSaveGame immediately overwrites with the
                // default list.
                FileStream stream = File.Create(path);
                stream.Close();

                List<SaveGameData> data = new List<SaveGameData>();
                // One entry per level, 31 in all, each starting as neither completed nor fully
                // collected.
                for (int i = 0; i < 31; i++)
                {
                    SaveGameData t = new SaveGameData();
                    data.Add(t);
                }
                // The container is disposed here because DoSaveGame opens its own. The later
                // IsDisposed check keeps it from being disposed twice.
                container.Dispose();
                DoSaveGame(device, data, idx);
            }

            // change: dispose the container later...
            if (!container.IsDisposed)
            {
                container.Dispose();
            }
        }//DoCreate
    }//Save
}//namespace
