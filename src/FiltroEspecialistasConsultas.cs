/*
 * Fetches the consultation topics in the member's language and lists them as buttons in
 * ContainerAfinidadesFiltroConsultas. Start runs loadPage once, and each later run replaces the
 * old buttons.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// The specialists' filter of the consultations, beside Filtro on "CargaDatosPrincipal": the
/// consultation topics to choose from, in the member's language. Configuracion loads the page
/// again after a language change.
/// </summary>
public class FiltroEspecialistasConsultas : MonoBehaviour
{
	UserData user;
	Principal principal;

	public GameObject ContainerAfinidadesFiltroConsultas;
	public GameObject PrefabAfinidad;

	[System.Serializable]
	public class DataAfinidades
	{
		public List<ItemAfinidad> d;
	}
	[System.Serializable]
	public class ItemAfinidad
	{
		public int codigo;
		public string texto;
	}

	DataAfinidades listAfinidadesData;

	void Start()
	{
		user = GameObject.Find("User_Control").GetComponent<UserData>();
		principal = GameObject.Find("CargaDatosPrincipal").GetComponent<Principal>();
		StartCoroutine(loadPage());
	}

	public IEnumerator loadPage()
	{
		// The container stays hidden while loading, and stays hidden if the reply can't be parsed.
		ContainerAfinidadesFiltroConsultas.SetActive(false);

		UnityWebRequest wloadAfinidades = UnityWebRequest.Get(user.mainPath + "Get_afinidades?idioma=" + user.idioma);
		yield return wloadAfinidades.SendWebRequest();
		string temp = wloadAfinidades.downloadHandler.text;
		temp = principal.DecodeEncodedNonAsciiCharacters(temp);
		temp = principal.StripHTML(temp);
		// This is the same clean-up as CalendarController.Limpiar: line breaks and escapes become
		// marker words before every backslash is dropped.
		temp = temp.Replace("\r\n", "saltoLinea");
		temp = temp.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
		temp = temp.Replace(@"\n", "saltoLinea");
		temp = temp.Replace("\r", "");
		temp = temp.Replace("\t", "tabulaZioa");
		temp = temp.Replace(@"\", "");
		temp = temp.Replace("]\"", "]");
		temp = temp.Replace("\"[", "[");

		listAfinidadesData = JsonUtility.FromJson<DataAfinidades>(temp);

		if (listAfinidadesData != null)
		{
			// Destroy takes effect at the end of the frame, so childCount stays fixed and a
			// forward loop reaches every old button.
			for (int childs = 0; childs < ContainerAfinidadesFiltroConsultas.transform.childCount; childs++)
			{
				Destroy(ContainerAfinidadesFiltroConsultas.transform.GetChild(childs).gameObject);
			}
			for (int i = 0; i < listAfinidadesData.d.Count; i++)
			{
				GameObject instAfinidad = Instantiate(PrefabAfinidad, transform.position, Quaternion.identity);
				// The topic code and the list position follow after dashes: code 7 in third place
				// gives "bSelectAfinidad-7-2".
				instAfinidad.name = "bSelectAfinidad-" + listAfinidadesData.d[i].codigo + "-" + i;
				instAfinidad.GetComponent<Text>().text = listAfinidadesData.d[i].texto.Replace("ComIlla", "\"");
				instAfinidad.transform.GetChild(5).GetComponent<Text>().text = listAfinidadesData.d[i].texto.Replace("ComIlla", "\"");
				instAfinidad.transform.SetParent(ContainerAfinidadesFiltroConsultas.transform, false);
			}
			ContainerAfinidadesFiltroConsultas.SetActive(true);
		}
	}
}
