/*
 * Saves a PNG of the screen to the user's Pictures folder when either screenshot key is released,
 * then reports the path to the Unity log and the starmap log panel. At Start the object destroys
 * itself if GameVersionManager.MadeWithBuildManager is true.
 */
using System;
using System.IO;
using UnityEngine;

namespace SOLRETOR
{
	public class ScreenshotMaker : MonoBehaviourExtended
	{
		[Tooltip("Subdirectory in OS MyPictures folder where all screenshots will be saved. Created if doesn't exist. Not used if left empty")]
		public string directory;

		[Tooltip("File name to be saved without .png suffix")]
		public string fileName;

		[Tooltip("If TRUE then each picture saved (except the first) will have a number counting up in it. If FALSE each screenshot overwrites previous")]
		public bool autoNumber = true;

		[Tooltip("Build only! If TRUE then Unity output_log.txt will be saved with the same name and path as the picture, but with txt extension")]
		public bool saveLogSnapshotToo;

		int screenshotCount;

		void Start()
		{
			if (GameVersionManager.MadeWithBuildManager)
				Destroy(gameObject);
		}

		void Update()
		{
			if (KeyBindingManager.GetKeyUp(KeyAction.TakeScreenshot, KeyAction.TakeScreenshotAlt))
				TakeScreenshot();
		}

		void TakeScreenshot()
		{
			// Backslashes become forward slashes so the path joins cleanly with the "/" separators
			// added below.
			var myPictures = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures).Replace("\\", "/") + "/";
			var fileDirectory = !string.IsNullOrEmpty(directory) ? myPictures + directory + "/" : myPictures;
			if (!Directory.Exists(fileDirectory))
				Directory.CreateDirectory(fileDirectory);

			var path = fileDirectory + fileName;
			// With fileName "shot", if shot.png exists the loop tries shot1, shot2 and so on until
			// it finds a free name. screenshotCount keeps its value between captures, so the next
			// search starts after the last number used.
			if (autoNumber)
			{
				while (File.Exists(path + ".png"))
				{
					screenshotCount++;
					path = fileDirectory + fileName + screenshotCount.ToString();
				}
			}

			var fullPath = path + ".png";
			ScreenCapture.CaptureScreenshot(fullPath);
			var log = "Saved screenshot to \"" + fullPath + "\"";
			Debug.Log(log);
			SOLRETOR.UI.StarmapLogPanelUI.AddLine(SOLRETOR.UI.StarmapLogPanelUI.MsgType.Normal, log);
		}
	}
}
