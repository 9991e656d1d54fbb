/*
 * Demo screen for MobileKit. The camera and gallery buttons open the image picker, with a circular
 * crop when the toggle is on, and the picked image becomes the cube material's texture. The share
 * button saves a screenshot as a JPG and shares it. Start registers the button listeners and
 * initialises MobileKit, and Update spins the cube every frame.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using CornFlex;

public class MobileKitDemo : MonoBehaviour
{
	public Button cameraButton;
	public Button galleryButton;
	public Button shareButton;
	public Toggle cropToggle;
	public Material cubeMaterial;
	public Transform cube;

	// Use this for initialization
	void Start ()
	{
		cameraButton.onClick.AddListener(OnCameraButton);
		galleryButton.onClick.AddListener(OnGalleryButton);
		shareButton.onClick.AddListener(OnShareButton);

		MobileKit.Init (true);
	}
	void OnCameraButton(){
		MobileKitImageFormat imageFormat = cropToggle.isOn ? MobileKitImageFormat.Circular : MobileKitImageFormat.None;
		MobileKit.OpenImagePicker(MobileKitAction.Camera, imageFormat, OnImagePicked);
	}
	
	void OnGalleryButton(){
		MobileKitImageFormat imageFormat = cropToggle.isOn ? MobileKitImageFormat.Circular : MobileKitImageFormat.None;

		MobileKit.OpenImagePicker (MobileKitAction.Gallery, imageFormat, OnImagePicked);
	}

	void OnImagePicked(string filepath){
		try {
			if(filepath.Contains("http://")|| filepath.Contains("https://")){
				StartCoroutine (LoadFromWWW (filepath));
			}
			else{
				// LoadImage resizes the texture to the decoded image, so the 200x200 size does not
				// limit the result.
				Texture2D s = new Texture2D (200, 200);
				s.LoadImage (File.ReadAllBytes (filepath));
				cubeMaterial.mainTexture = s;
			}
		} catch {
		}
	}

	IEnumerator LoadFromWWW(string url){
		WWW imgreq = new WWW (url);
		yield return imgreq;
		Texture2D tex = new Texture2D (200, 200);
		imgreq.LoadImageIntoTexture (tex);
		cubeMaterial.mainTexture = tex;
	}

	void OnShareButton(){
		StartCoroutine (TakeScreenShot ());
	}

	public IEnumerator TakeScreenShot()
	{
		// ReadPixels has to run after the frame finishes rendering, so the capture waits for end
		// of frame.
		yield return new WaitForEndOfFrame();
		var tex = new Texture2D(Screen.width,Screen.height, TextureFormat.RGB24, false);
		tex.ReadPixels(new Rect(0,0,Screen.width,Screen.height),0,0);
		tex.Apply();
		byte[] _bytes = tex.EncodeToJPG();
		// Every share overwrites the same Screenshot.jpg in persistent data storage.
		string _path = UnityEngine.Application.persistentDataPath + "/Screenshot.jpg";
		System.IO.File.WriteAllBytes(_path, _bytes);

		MobileKit.Share ("Share", "Hello World!", _path);
	}

	void Update(){
		cube.Rotate (new Vector3 (0.3f, 0.1f, 0.25f));
	}

}
