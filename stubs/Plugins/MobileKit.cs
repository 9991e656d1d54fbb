// Stand-in for the CornFlex MobileKit plug-in (device camera, gallery and share sheet): the picker hands
// back the image file that the host chose for the camera or the gallery; a share is recorded.
using System;
using System.Collections.Generic;

namespace CornFlex
{
	public enum MobileKitAction { Camera, Gallery }
	public enum MobileKitImageFormat { None, Circular, Full }

	public static class MobileKit
	{
		/// <summary>The image file the device's camera or gallery gives; null when the user cancels.</summary>
		public static string CameraImage, GalleryImage;
		public static readonly List<(string title, string text, string file)> Shared = new List<(string, string, string)>();

		public static void Init(bool debug) { }

		public static void OpenImagePicker(MobileKitAction action, MobileKitImageFormat format, Action<string> callback)
		{
			string path = action == MobileKitAction.Camera ? CameraImage : GalleryImage;
			if (path != null) callback(path);
		}

		public static void Share(string title, string text, string file) { Shared.Add((title, text, file)); }
	}
}
