// Stand-in for the DorleRen file browser plug-in: the browser hands back the files that the host chose.
using System;
using UnityEngine;

namespace DorleRen.FileBrowser
{
	public enum SfbMode { Open, Save }

	public class SfbSettings
	{
		public bool RequireFileExtensionInSaveMode;
		public bool ShowHiddenFiles;
		public string SettingsSaveFileName;
	}

	public class SkywardFileBrowser : MonoBehaviour
	{
		/// <summary>The files the user picks next; null when the user closes the browser.</summary>
		public static string[] ChosenFiles;
		public SfbSettings Settings = new SfbSettings();

		public void OpenFile(string path, Action<string[]> outputCallback, Action callbackCloseWindow, string[] extensions = null)
		{
			if (ChosenFiles != null) outputCallback(ChosenFiles);
			else callbackCloseWindow?.Invoke();
		}
	}
}

namespace DorleRen.FileBrowser.Example
{
	public class FirstPersonController : Behaviour { }
}
