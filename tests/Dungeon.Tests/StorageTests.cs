/*
 * Checks DataManager's storage and trial behaviour. FreshDevice points DUNGEON_SAVE_DIR at a new
 * temporary folder and chooses a SharedSaveDevice through its prompt, and each test hands that
 * device to DataManager before using it. Because this state is shared across the process, the
 * tests run in the one DataManager collection.
 */
using System;
using System.IO;
using EasyStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace Dungeon.Tests
{
    // DataManager, the trial answer and DUNGEON_SAVE_DIR are shared by the whole process: these tests take turns
    [CollectionDefinition("DataManager")]
    public class DataManagerCollection
    {
    }

    [Collection("DataManager")]
    public class StorageTests
    {
        /// <summary>A save device chosen as the press-start screen does, on a fresh temporary folder.</summary>
        internal static SaveDevice FreshDevice()
        {
            // A new GUID in the folder name means no save left by an earlier call can be seen.
            Environment.SetEnvironmentVariable("DUNGEON_SAVE_DIR", Path.Combine(Path.GetTempPath(), "saves" + Guid.NewGuid().ToString("N")));
            SharedSaveDevice device = new SharedSaveDevice();
            SaveDevice chosen = null;
            device.PromptForDevice();
            // The handler records the device that raises DeviceSelected. If Update raises no such
            // event, chosen stays null.
            device.DeviceSelected += (s, e) => chosen = (SaveDevice)s;
            device.Update(new GameTime());
            return chosen;
        }

        [Fact]
        public void ProgressFileIsSavedOnTheChosenDevice()
        {
            DataManager.SaveDevice = FreshDevice();
            Assert.False(DataManager.ProgressFileExists());

            DataManager.CreateProgressFile();
            Assert.True(DataManager.ProgressFileExists());
        }

        [Fact]
        public void TrialKeepsLiveSharingOff()
        {
            DataManager.SaveDevice = FreshDevice();
            // With a signed-in gamer set and the live manager started, AllowLiveSharing must still
            // be false.
            DataManager.ActiveGamer = new SignedInGamer("Tester", PlayerIndex.One, true);
            DataManager.StartLiveManager(null);

            Assert.False(DataManager.AllowLiveSharing);
        }
    }
}
