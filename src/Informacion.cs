/*
 * Fetches an information record from the server, cleans the text into JSON with Principal's
 * helpers, and shows its contact text and a language-dependent policy text in a panel.
 * loadInformacion must run as a coroutine after Start has found UserData and Principal. While the
 * panel is shown, LateUpdate resizes the policy area, and OnClick closes the panel or opens a mail
 * link.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.XPath;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

public class Informacion : MonoBehaviour
{
	public Transform PanelInformacion;
	private UserData user;
	private Principal principal;
	private DataInformacion listItemInformacion;


	void Start()
	{
		user = GameObject.Find("User_Control").GetComponent<UserData>();
		principal = GameObject.Find("CargaDatosPrincipal").GetComponent<Principal>();
	}


	void Update()
	{

	}



	void LateUpdate()
	{
		if (PanelInformacion.gameObject.activeSelf)
		{
			// Every frame while the panel is visible, the container is set to 700 wide and to its
			// policy text's height plus 185 tall, so it grows with the text that loadInformacion
			// sets.
			PanelInformacion.transform.GetChild(0).GetChild(1).GetChild(1).GetComponent<RectTransform>().sizeDelta = new Vector2(700f, PanelInformacion.transform.GetChild(0).GetChild(1).GetChild(1).GetChild(2).GetComponent<RectTransform>().rect.height + 185f);
		}
	}



	public IEnumerator loadInformacion()
	{
		UnityWebRequest wloadInformacion = UnityWebRequest.Get(user.mainPath + "Get_Informacion");
		yield return wloadInformacion.SendWebRequest();

		string temp = wloadInformacion.downloadHandler.text;
		wloadInformacion.Dispose();

		// Decoding runs first so its markers survive StripHTML; the backslash left from each
		// escape is removed further down.
		temp = principal.DecodeEncodedNonAsciiCharacters(temp);
		temp = principal.StripHTML(temp);

		temp = temp.Replace("\r\n", "saltoLinea");
		// An escaped "\r\n", its backslashes doubled in a list sent as text, becomes one marker.
		temp = temp.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
		temp = temp.Replace("\\n", "saltoLinea");

		temp = temp.Replace("\r", string.Empty);

		temp = temp.Replace("\t", "tabulaZioa");

		// Backslashes are removed only after escaped line breaks have become markers; otherwise a
		// backslash-n would turn into a bare n.
		temp = temp.Replace(@"\", string.Empty);

		// Dropping the quotes around brackets turns a list sent as a quoted string into a real
		// array for the d field.
		temp = temp.Replace("]\"", "]");
		temp = temp.Replace("\"[", "[");

		listItemInformacion = JsonUtility.FromJson<DataInformacion>(temp);

		if (listItemInformacion != null)
		{
			// An empty list leaves the panel texts and visibility untouched.
			if (listItemInformacion.d.Count > 0)
			{
				PanelInformacion.transform.GetChild(0).GetChild(1).GetChild(1).GetChild(0).GetChild(0).GetComponent<Text>().text = listItemInformacion.d[0].contacto.Replace("ComIlla", "\"");
				if (user.idioma == "1")
				{
					PanelInformacion.transform.GetChild(0).GetChild(1).GetChild(1).GetChild(2).GetComponent<TMPro.TextMeshProUGUI>().SetText(listItemInformacion.d[0].politica.Replace("ComIlla", "\"").Replace("saltoLinea",Environment.NewLine));
				}
				else
				{
					PanelInformacion.transform.GetChild(0).GetChild(1).GetChild(1).GetChild(2).GetComponent<TMPro.TextMeshProUGUI>().SetText(listItemInformacion.d[0].politica2.Replace("ComIlla", "\"").Replace("saltoLinea", Environment.NewLine));
                }

				PanelInformacion.gameObject.SetActive(true);
			}
		}
	}

	public void OnClick()
	{
		// The part of the clicked object's name before the first '-' picks the action; other names
		// do nothing.
		string nombreBoton = EventSystem.current.currentSelectedGameObject.name;
		String[] nombreBotonSplit = nombreBoton.Split('-');

		switch (nombreBotonSplit[0])
		{
			case "bCerrar":
				PanelInformacion.gameObject.SetActive(false);
				break;
			case "bMailTo":
				string email = "mailto:" + EventSystem.current.currentSelectedGameObject.GetComponent<Text>().text;
				Application.OpenURL(email);
				break;
		}
	}


	/// <summary>
	/// JsonUtility maps JSON keys to fields by name, so these field names must match the server's
	/// keys.
	/// </summary>
	[Serializable]
	public class ItemInformacion
	{
		public string contacto;
		public string politica;
        public string politica2;
    }

	[Serializable]
	public class DataInformacion
	{
		public List<ItemInformacion> d;
	}
}
