/*
 * Loads one month of agenda events from the service and lists them as buttons, each named with its
 * event's code. Update starts a load whenever actualizado is false; MonthPrev and MonthNext move
 * the month and clear that flag, so the next frame reloads. Clicking an event puts its code in the
 * detail view's name and clears DetalleEvento's flag, which makes that script load the detail.
 * Limpiar is also used by DetalleEvento and needs the Principal found in Start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.EventSystems;

/// <summary>
/// The agenda's month view: shows the month's events in containerEventos and reloads them when
/// actualizado is false. The events are those of the specialist whose code the calendar view's name
/// carries ("X-code", set when opened from their profile), mine when desdePerfil, everyone's
/// otherwise; when filtro is set FiltroAgenda's parametrosfiltro narrows them.
/// </summary>
public class CalendarController : MonoBehaviour
{
	UserData user;
	Principal principal;
	public GameObject panelAgenda;
	public GameObject containerEventos;
	public GameObject PrefabEvento;
	public Text _yearNumText;
	public Text _monthNumText;
	public bool actualizado;
	public bool filtro;
	public string parametrosfiltro;
	public bool desdePerfil;

	private DateTime _dateTime = DateTime.Now;

	void Start()
	{
		user = GameObject.Find("User_Control").GetComponent<UserData>();
		principal = GameObject.Find("CargaDatosPrincipal").GetComponent<Principal>();
	}

	void Update()
	{
		// The flag is set in the same frame the load starts, so one change starts one request
		// rather than one per frame.
		if (!actualizado)
		{
			StartCoroutine(CargarEventos());
			actualizado = true;
		}
	}

	IEnumerator CargarEventos()
	{
		// "0" stands when the view's name carries no code and desdePerfil is off; a view named
		// "X-42" asks for code 42.
		string codUsuario = "0";
		string[] vista = panelAgenda.transform.GetChild(0).name.Split('-');
		if (vista.Length > 1)
		{
			codUsuario = vista[1];
		}
		else if (desdePerfil)
		{
			codUsuario = user.codigo;
		}
		// The month's first and last day, with the month not zero-padded: for April, fechaini ends
		// in "-4-01" and fechafin in "-4-30"; DaysInMonth also gives 28 or 29 for February.
		string fechaini = _dateTime.Year + "-" + _dateTime.Month + "-01";
		string fechafin = _dateTime.Year + "-" + _dateTime.Month + "-" + DateTime.DaysInMonth(_dateTime.Year, _dateTime.Month);
		string url = user.mainPath + "GetAgendaByEspecialista?codUsuario=" + codUsuario + "&fechaini=" + fechaini + "&fechafin=" + fechafin;
		if (filtro)
		{
			// codLogueado tells the service whose friends "amigos=si" means.
			url += "&codLogueado=" + user.codigo + "&" + parametrosfiltro;
		}

		UnityWebRequest wloadEventos = UnityWebRequest.Get(url);
		yield return wloadEventos.SendWebRequest();
		// Old buttons go once the reply arrives, before parsing. The loop counts down because
		// DestroyImmediate removes each child at once and would shift the later indices.
		for (int i = containerEventos.transform.childCount - 1; i >= 0; i--)
		{
			DestroyImmediate(containerEventos.transform.GetChild(i).gameObject);
		}
		Eventos.listaEventos listaEventosData = JsonUtility.FromJson<Eventos.listaEventos>(Limpiar(wloadEventos.downloadHandler.text));

		_yearNumText.text = _dateTime.Year.ToString();
		// Month runs from 1 to 12, hence the -1. Language "1" gets the Spanish names and any other
		// value the English ones.
		if (user.idioma == "1")
		{
			_monthNumText.text = new string[] { "ENERO", "FEBRERO", "MARZO", "ABRIL", "MAYO", "JUNIO", "JULIO", "AGOSTO", "SEPTIEMBRE", "OCTUBRE", "NOVIEMBRE", "DICIEMBRE" }[_dateTime.Month - 1];
		}
		else
		{
			_monthNumText.text = new string[] { "JANUARY", "FEBRUARY", "MARCH", "APRIL", "MAY", "JUNE", "JULY", "AUGUST", "SEPTEMBER", "OCTOBER", "NOVEMBER", "DECEMBER" }[_dateTime.Month - 1];
		}

		if (listaEventosData != null)
		{
			for (int i = 0; i < listaEventosData.d.Count; i++)
			{
				// fechaini and fechafin come as "dd/MM/yyyy HH:mm".
				string[] inicio = listaEventosData.d[i].fechaini.Split(' ');
				// dia holds day, month and year in that order, so the DateTime takes them
				// reversed.
				string[] dia = inicio[0].Split('/');
				GameObject instEvento = Instantiate(PrefabEvento, transform.position, Quaternion.identity);
				// OnClick reads the code back from this name, after the dash.
				instEvento.name = "bEvento-" + listaEventosData.d[i].codigo;
				instEvento.transform.GetChild(0).GetComponent<Text>().text = principal.cambiarFechaIdioma(new DateTime(int.Parse(dia[2]), int.Parse(dia[1]), int.Parse(dia[0])));
				instEvento.transform.GetChild(1).GetComponent<Text>().text = listaEventosData.d[i].titulo.Replace("ComIlla", "\"");
				instEvento.transform.GetChild(2).GetComponent<Text>().text = inicio[1] + " - " + listaEventosData.d[i].fechafin.Split(' ')[1];
				instEvento.GetComponent<Button>().onClick.AddListener(delegate { OnClick(); });
				instEvento.transform.SetParent(containerEventos.transform, false);
			}
		}
	}

	/// <summary>Back to the current month; the caller clears actualizado to reload.</summary>
	public void GetFechaActual()
	{
		_dateTime = DateTime.Now;
	}

	public void MonthPrev()
	{
		_dateTime = _dateTime.AddMonths(-1);
		actualizado = false;
	}

	public void MonthNext()
	{
		_dateTime = _dateTime.AddMonths(1);
		actualizado = false;
	}

	public void OnClick()
	{
		// The part before the dash picks the action; on an event button, the part after it is the
		// event's code.
		string[] nombreGameObject = EventSystem.current.currentSelectedGameObject.name.Split('-');
		switch (nombreGameObject[0])
		{
			case "bEvento":
				// The detail view (child 2) reads the event's code from its name.
				panelAgenda.transform.GetChild(2).name = panelAgenda.transform.GetChild(2).name.Split('-')[0] + "-" + nombreGameObject[1];
				panelAgenda.transform.GetChild(2).GetComponent<DetalleEvento>().detalleactualizado = false;
				panelAgenda.transform.GetChild(2).gameObject.SetActive(true);
				panelAgenda.transform.GetChild(0).gameObject.SetActive(false);
				break;
			case "bCrearEvento":
				panelAgenda.transform.GetChild(1).gameObject.SetActive(true);
				panelAgenda.transform.GetChild(0).gameObject.SetActive(false);
				break;
			case "bFiltroAgenda":
				for (int j = 0; j < panelAgenda.transform.GetChild(4).childCount; j++)
				{
					panelAgenda.transform.GetChild(4).GetChild(j).gameObject.SetActive(false);
				}
				panelAgenda.transform.GetChild(3).gameObject.SetActive(true);
				panelAgenda.transform.GetChild(0).gameObject.SetActive(false);
				break;
		}
	}

	/// <summary>The usual clean-up of a reply before JsonUtility reads it.</summary>
	public string Limpiar(string temp)
	{
		temp = principal.DecodeEncodedNonAsciiCharacters(temp);
		temp = principal.StripHTML(temp);

		// Order matters: line breaks and their escaped forms become marker words before every
		// backslash is dropped. Done the other way round, an escaped "\n" would lose its backslash
		// and leave a stray n.
		temp = temp.Replace("\r\n", "saltoLinea");
		temp = temp.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
		temp = temp.Replace("\\n", "saltoLinea");
		temp = temp.Replace("\r", string.Empty);
		temp = temp.Replace("\t", "tabulaZioa");
		temp = temp.Replace("\\", string.Empty);
		// A list sent as a quoted string, "[...]", becomes a plain JSON array that JsonUtility can
		// fill.
		temp = temp.Replace("]\"", "]");
		temp = temp.Replace("\"[", "[");

		return temp;
	}
}
