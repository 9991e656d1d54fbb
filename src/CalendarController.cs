using UnityEngine;

/// <summary>
/// The agenda's month view: shows the month's events in containerEventos and reloads them when
/// actualizado is false.
/// </summary>
public class CalendarController : MonoBehaviour
{
	public GameObject containerEventos;
	public bool actualizado;
	public bool filtro;
	public string parametrosfiltro;
	public bool desdePerfil;

	public void GetFechaActual()
	{
	}
}
