/*
 * Loads and shows one agenda event and its interests once the calendar names the detail view with
 * the event's code and clears detalleactualizado. The load first leaves only the back button on
 * the agenda's bar, then adds the edit button for the event's owner. OnClick hands the code on to
 * the edit form through that form's name. On the way back it strips the code, so a later Update
 * loads nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.EventSystems;

/// <summary>
/// The agenda's event detail: shows the event whose code its name carries ("X-code", set by the
/// calendar) and reloads it when detalleactualizado is false. The event's owner gets the edit button
/// (child 4 of the button bar), which opens the edit form with the code in child 1's name.
/// </summary>
public class DetalleEvento : MonoBehaviour
{
	UserData user;
	Principal principal;
	public GameObject panelAgenda;
	public bool detalleactualizado;
	public Text tituloEvento, fechaEvento, horaEvento, descripcionEvento, ubicacionEvento, afinidadesEvento, nombreUsuarioEvento;
	public Image avatarEvento;

	void Start()
	{
		user = GameObject.Find("User_Control").GetComponent<UserData>();
		principal = GameObject.Find("CargaDatosPrincipal").GetComponent<Principal>();
	}

	void Update()
	{
		if (!detalleactualizado)
		{
			// A name without a dash, as bAtrasDetalle leaves it, loads nothing, but the flag is
			// still set.
			string[] detalle = panelAgenda.transform.GetChild(2).name.Split('-');
			if (detalle.Length > 1)
			{
				StartCoroutine(CargarDetalle(detalle[1]));
			}
			detalleactualizado = true;
		}
	}

	CalendarController Calendario()
	{
		// The calendar sits four levels under child 0; it is used here only for its Limpiar.
		return panelAgenda.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<CalendarController>();
	}

	IEnumerator CargarDetalle(string codEvento)
	{
		UnityWebRequest wloadEvento = UnityWebRequest.Get(user.mainPath + "CargarEvento?codEvento=" + codEvento + "&idioma=" + user.idioma);
		yield return wloadEvento.SendWebRequest();
		Eventos.listaDetalleEventos listaDetalle = JsonUtility.FromJson<Eventos.listaDetalleEventos>(Calendario().Limpiar(wloadEvento.downloadHandler.text));

		// The bar is reset even when the reply holds no event, leaving only child 10, the detail's
		// back button.
		for (int j = 0; j < panelAgenda.transform.GetChild(4).childCount; j++)
		{
			panelAgenda.transform.GetChild(4).GetChild(j).gameObject.SetActive(false);
		}
		panelAgenda.transform.GetChild(4).GetChild(10).gameObject.SetActive(true);

		if (listaDetalle != null && listaDetalle.d.Count > 0)
		{
			Eventos.itemDetalleEvento evento = listaDetalle.d[0];
			// fecha comes as day/month/year, so its parts go into the DateTime reversed.
			string[] dia = evento.fecha.Split('/');
			tituloEvento.text = evento.titulo.Replace("ComIlla", "\"").Replace("saltoLinea", "\n");
			fechaEvento.text = principal.cambiarFechaIdioma(new DateTime(int.Parse(dia[2]), int.Parse(dia[1]), int.Parse(dia[0])));
			horaEvento.text = evento.inicio + " - " + evento.fin;
			descripcionEvento.text = evento.descripcion.Replace("ComIlla", "\"").Replace("saltoLinea", "\n");
			ubicacionEvento.text = evento.ubicacion.Replace("ComIlla", "\"");
			nombreUsuarioEvento.text = evento.nombre.Replace("ComIlla", "\"");
			panelAgenda.transform.GetChild(4).GetChild(4).gameObject.SetActive(evento.codUsuario == user.codigo);

			UnityWebRequest wloadAfinidades = UnityWebRequest.Get(user.mainPath + "CargarAfinidadesByEvento?codEvento=" + codEvento + "&idioma=" + user.idioma);
			yield return wloadAfinidades.SendWebRequest();
			Eventos.DataAfinidades listAfinidadesData = JsonUtility.FromJson<Eventos.DataAfinidades>(Calendario().Limpiar(wloadAfinidades.downloadHandler.text));
			// Emptied first so the previous event's interests don't remain; three items give "A,
			// B, C".
			afinidadesEvento.text = string.Empty;
			if (listAfinidadesData != null)
			{
				for (int i = 0; i < listAfinidadesData.d.Count; i++)
				{
					if (i > 0)
					{
						afinidadesEvento.text += ", ";
					}
					afinidadesEvento.text += listAfinidadesData.d[i].texto.Replace("ComIlla", "\"");
				}
			}

			// The default avatar goes in first, so an event without an avatar, or a failed
			// download, doesn't keep the previous event's picture.
			avatarEvento.sprite = principal.spriteToUseDefault;
			if (evento.avatar != string.Empty)
			{
				WWW www = new WWW(user.mainPathImagenes + "idcontent/usuarios/" + evento.avatar);
				yield return www;
				if (www.error == null)
				{
					// The downloaded image is copied into an RGB24 texture and shown as a sprite
					// pivoted at its bottom-left corner, at 100 pixels per unit.
					Texture2D mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGB24, false);
					www.LoadImageIntoTexture(mitexture);
					avatarEvento.sprite = Sprite.Create(mitexture, new Rect(0.0f, 0.0f, mitexture.width, mitexture.height), new Vector2(0.0f, 0.0f), 100.0f);
				}
			}
		}
	}

	public void OnClick()
	{
		string[] nombreGameObject = EventSystem.current.currentSelectedGameObject.name.Split('-');
		switch (nombreGameObject[0])
		{
			case "bEditarEvento":
				// Eventos opens in edit mode when child 1's name carries the event's code.
				panelAgenda.transform.GetChild(1).name = panelAgenda.transform.GetChild(1).name.Split('-')[0] + "-" + panelAgenda.transform.GetChild(2).name.Split('-')[1];
				panelAgenda.transform.GetChild(1).gameObject.SetActive(true);
				panelAgenda.transform.GetChild(2).gameObject.SetActive(false);
				break;
			case "bAtrasDetalle":
				// Keeps only the part before the dash, so the detail loads nothing until the
				// calendar names it again.
				panelAgenda.transform.GetChild(2).name = panelAgenda.transform.GetChild(2).name.Split('-')[0];
				panelAgenda.transform.GetChild(0).gameObject.SetActive(true);
				for (int j = 0; j < panelAgenda.transform.GetChild(4).childCount; j++)
				{
					panelAgenda.transform.GetChild(4).GetChild(j).gameObject.SetActive(false);
				}
				// Back on the calendar, the bar shows children 1 and 6, the new-event and filter
				// buttons.
				panelAgenda.transform.GetChild(4).GetChild(1).gameObject.SetActive(true);
				panelAgenda.transform.GetChild(4).GetChild(6).gameObject.SetActive(true);
				panelAgenda.transform.GetChild(2).gameObject.SetActive(false);
				break;
		}
	}
}
