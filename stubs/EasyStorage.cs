// Stand-in for EasyStorage (Nick Gravelyn's XNA save-device library, not served by any registry): a small
// working replacement. The "device" is a folder: DUNGEON_SAVE_DIR if that environment variable is set, else
// DieHardDungeon in the user's local data folder. Each container is a folder in it, each file a real file.
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace EasyStorage
{
    /// <summary>Writes or reads a save file through its stream.</summary>
    public delegate void FileAction(Stream stream);

    public enum Language
    {
        German,
        Spanish,
        English,
        French,
        Italian,
        Japanese
    }

    public static class EasyStorageSettings
    {
        /// <summary>Languages of the device prompts. No prompt is shown here, so there is nothing to translate.</summary>
        public static void SetSupportedLanguages(Language language)
        {
        }
    }

    /// <summary>What happens after the player cancels the device selector or the device goes away.</summary>
    public enum SaveDeviceEventResponse
    {
        Nothing,
        Prompt,
        Force
    }

    public class SaveDeviceEventArgs : EventArgs
    {
        public SaveDeviceEventResponse Response { get; set; }
    }

    /// <summary>A save device that saves and loads when ready. SaveAsync has finished when it returns.</summary>
    public interface IAsyncSaveDevice
    {
        bool IsReady { get; }
        bool FileExists(string containerName, string fileName);
        void Load(string containerName, string fileName, FileAction loadAction);
        void SaveAsync(string containerName, string fileName, FileAction saveAction);
    }

    /// <summary>
    /// A save device, added to Game.Components. PromptForDevice chooses the device in the next Update and raises
    /// DeviceSelected there. The folder is always there, so the selector is never cancelled and the device never
    /// goes away: DeviceSelectorCanceled and DeviceDisconnected are never raised.
    /// </summary>
    public abstract class SaveDevice : IGameComponent, IUpdateable, IAsyncSaveDevice
    {
        string folder;
        bool promptPending;

        public event EventHandler<EventArgs> DeviceSelected;
        public event EventHandler<SaveDeviceEventArgs> DeviceSelectorCanceled
        {
            add { }
            remove { }
        }
        public event EventHandler<SaveDeviceEventArgs> DeviceDisconnected
        {
            add { }
            remove { }
        }

        /// <summary>True once a device has been chosen.</summary>
        public bool IsReady
        {
            get { return folder != null; }
        }

        /// <summary>The folder of the device this kind of save device chooses.</summary>
        protected abstract string ChooseFolder();

        /// <summary>Asks for a device; it is chosen in the next Update.</summary>
        public void PromptForDevice()
        {
            promptPending = true;
        }

        public void Update(GameTime gameTime)
        {
            if (promptPending)
            {
                promptPending = false;
                folder = ChooseFolder();
                if (DeviceSelected != null)
                    DeviceSelected(this, EventArgs.Empty);
            }
        }

        public bool FileExists(string containerName, string fileName)
        {
            return File.Exists(Path.Combine(folder, containerName, fileName));
        }

        public void Load(string containerName, string fileName, FileAction loadAction)
        {
            using (FileStream stream = File.OpenRead(Path.Combine(folder, containerName, fileName)))
                loadAction(stream);
        }

        public void SaveAsync(string containerName, string fileName, FileAction saveAction)
        {
            string container = Path.Combine(folder, containerName);
            Directory.CreateDirectory(container);
            using (FileStream stream = File.Create(Path.Combine(container, fileName)))
                saveAction(stream);
        }

        public void Initialize()
        {
        }

        public bool Enabled
        {
            get { return true; }
        }

        public int UpdateOrder
        {
            get { return 0; }
        }

        public event EventHandler<EventArgs> EnabledChanged
        {
            add { }
            remove { }
        }

        public event EventHandler<EventArgs> UpdateOrderChanged
        {
            add { }
            remove { }
        }
    }

    /// <summary>The device shared by every player: DUNGEON_SAVE_DIR, else the user's local data folder/DieHardDungeon.</summary>
    public class SharedSaveDevice : SaveDevice
    {
        protected override string ChooseFolder()
        {
            string folder = Environment.GetEnvironmentVariable("DUNGEON_SAVE_DIR");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DieHardDungeon");
            return folder;
        }
    }
}
