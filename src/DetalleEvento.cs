using UnityEngine;

/// <summary>
/// The agenda's event detail: shows the chosen event and reloads it when detalleactualizado is false.
/// </summary>
public class DetalleEvento : MonoBehaviour
{
	public bool detalleactualizado;
}
