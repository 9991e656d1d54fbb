using UnityEngine;

/// <summary>
/// The signed-in member's profile, the web service's base addresses and the token balance. Lives on
/// "User_Control"; the sign-in scene fills it and every screen reads it.
/// </summary>
public class UserData : MonoBehaviour
{
	public string codigo;
	public string mainPath;
	public string mainPathImagenes;
	public string roleCod;
	public string idioma;
	public int tokens;
	public string avatar;
	public string fondo;
	public bool adminComentarios;
	public string nombre;
	public string apellidos;
	public string email;
	public string telefono;
	public string descripcion1;
	public string descripcion2;
	public string ubicacion;
	public string sexo;
	public string fechaNacimiento;
	public string latitud;
	public string longitud;
	public string notificaciones;
	public string soloamigos;
	public string pueblo;
	public string estado;
}
