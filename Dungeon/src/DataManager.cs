using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using EasyStorage;
using XN;

namespace Dungeon
{
	/// <summary>
	/// Manages the LIVE save data
	/// </summary>
	public class DataManager
	{
		// Public variables
		public static SignedInGamer ActiveGamer = null;
		public static bool AllowLiveSharing = false;
		public static OnlineDataSyncManager LiveManager = null;
		public static TopScoreListContainer Scores = null;
		public static IAsyncSaveDevice SaveDevice;

		// Locals
		private static bool LiveDataToSave = false;

		// Filenames
		private static string scoresFile = "DiehardDungeon_Scores";
		private static string progressFile = "DiehardDungeon_Progress";
		private static string containerName = "DiehardDungeon_Save";

		// Screen Manager
		private static XNScreenManager screenManager;


		// Load info from save file
		public static void StartLiveManager(XNScreenManager sm)
		{
			// Start loading the file
			Scores = null;
			// Cleared first so that a missing save device or a failed load leaves sharing off and
			// nothing pending to save.
			AllowLiveSharing = false;
			LiveDataToSave = false;

			screenManager = sm;

			// Load the saved high scores if there are any
			if (SaveDevice != null && SaveDevice.IsReady)
			{
				if (SaveDevice.FileExists(containerName, scoresFile))
				{
					// Since this syncronizes use a lambda expression (so it cna use the reader locally)
					SaveDevice.Load(containerName, scoresFile, stream =>
					{
						using (BinaryReader reader = new BinaryReader(stream))
						{
							Scores = new TopScoreListContainer(reader);
						}
					});
				}
			}

			// Scores is still null when there is no ready device, no scores file, or the load did
			// not build a list. The fallback has 2 lists with up to 1000 entries each.
			if (Scores == null)
			{
				// Leaderboard for each difficulty
				// 1000 Max scores
				Scores = new TopScoreListContainer(2, 1000);
			}

			// If live is signed in - then allow sharing
			if (ActiveGamer != null)
			{
				// Sharing needs all three: not a trial, signed in to LIVE, and allowed online
				// sessions.
				AllowLiveSharing = !Guide.IsTrialMode && ActiveGamer.IsSignedInToLive && ActiveGamer.Privileges.AllowOnlineSessions;

				if (AllowLiveSharing)
				{
					// LiveManager must already be set here; nothing in this class creates it.
					LiveManager.start(ActiveGamer, Scores);

					// If someone signs i nagain but were already in LIVE access etc. remove and add again
					SignedInGamer.SignedOut -= GamerSignedOut;
					SignedInGamer.SignedOut += GamerSignedOut;
				}
			}
		}

		// Stop the live manager
		public static void StopLiveManager(bool exitGame)
		{
			// Exit the game after this function?
			if (exitGame)
			{
				LiveManager.stop(delegate()
				{
					// If we are leaving the game, we need to do it here even if error
					if (screenManager != null)
						screenManager.Game.Exit();
				}, true);

			}
			else
			{
				LiveManager.stop(null, false);
			}
		}

		// SignedOut event
		private static void GamerSignedOut(object sender, SignedOutEventArgs e)
		{
			// Make sure it is the gamer we are watching
			if (e.Gamer == ActiveGamer)
			{
				LiveManager.stop(null, false);
				// Detached so later sign-outs do not stop the manager or change screen again.
				SignedInGamer.SignedOut -= GamerSignedOut;

				// Move to the sign-in screen
				LoadingScreen.Load(screenManager, null, new PressStartMenuScreen());
			}
		}

		// Add results to the scores
		public static void AddLiveEntry(int listIndex, int score)
		{
			if (AllowLiveSharing)
			{
				// AllowLiveSharing is only set true in the branch where ActiveGamer was non-null.
				TopScoreEntry entry = new TopScoreEntry(ActiveGamer.Gamertag, score);

				Scores.addEntry(listIndex, entry, LiveManager);
			}
		}

		// Retrieve from live
		public static TopScoreEntry GetLiveEntry(int listIndex)
		{
			if (AllowLiveSharing)
			{
				if (Scores.containsEntryForGamertag(listIndex, ActiveGamer.Gamertag))
				{
					// A page size of one makes the fill return just this gamer's entry, at index
					// 0.
					TopScoreEntry[] result = new TopScoreEntry[1];
		
					Scores.fillPageThatContainsGamertagFromFullList(listIndex, result,
						ActiveGamer.Gamertag);

					return result[0];
				}
			}
			// Null when sharing is off or the gamer has no entry in this list.
			return null;
		}

		// Helper functions 
		public static void NotifyDataToSave()
		{
			LiveDataToSave = true;
		}

		public static void SaveLiveEntries()
		{
			if (LiveDataToSave)
			{
				// Save to local
				if (SaveDevice != null && SaveDevice.IsReady)
				{
					SaveDevice.SaveAsync(containerName, scoresFile, stream =>
					{
						using (BinaryWriter writer = new BinaryWriter(stream))
						{
							Scores.save(writer);
						}
					});
				}

				// The flag is cleared even when the device was not ready, so those scores are not
				// written until NotifyDataToSave is called again.
				LiveDataToSave = false;
			}
		}


		#region Misc Variables

		// Create the progress file - the one that detects the existance of a save file
		public static void CreateProgressFile()
		{
			if (SaveDevice != null && SaveDevice.IsReady)
			{
				SaveDevice.SaveAsync(containerName, progressFile, stream =>
				{
					using (BinaryWriter writer = new BinaryWriter(stream))
					{
						// Only the file's existence is checked, so its content does not matter.
						writer.Write(true);
					}
				});
			}
		}

		public static bool ProgressFileExists()
		{
			if (SaveDevice != null && SaveDevice.IsReady)
			{
				if (SaveDevice.FileExists(containerName, progressFile))
					return true;
			}
			// False whenever the device is missing or not ready, even if the file exists.
			return false;
		}

		#endregion
	}
}
