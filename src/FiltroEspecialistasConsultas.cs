using System.Collections;
using UnityEngine;

/// <summary>
/// The specialists' filter of the consultations, beside Filtro on "CargaDatosPrincipal".
/// </summary>
public class FiltroEspecialistasConsultas : MonoBehaviour
{
	public IEnumerator loadPage()
	{
		yield return null;
	}
}
