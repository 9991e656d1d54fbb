// Part of the replacement of the app's web service: the sign-in stand-in and the welcome endpoints.
using System.Globalization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

/// <summary>The sign-in stand-in and the welcome: licence seen, welcome text.</summary>

namespace Servicio
{
	public static class RutasInicio
	{
		public static void Mapear(WebApplication app, Almacen almacen)
		{
			// Sign-in stand-in: the member's record under UserData's field names (not a service reply).
			app.MapGet("/IniciarSesion", (HttpRequest q) =>
			{
				Usuario u = almacen.Usuario(q.QI("codigo"));
				if (u == null) return Results.NotFound();
				return Results.Text(Respuesta.Json(new
				{
					codigo = u.codigo.ToString(), u.email, u.nombre, u.apellidos, u.telefono, u.descripcion1, u.descripcion2,
					u.avatar, u.fondo, u.ubicacion, u.pueblo, u.estado, u.sexo, u.fechaNacimiento,
					roleCod = u.roleCod.ToString(), idioma = u.idioma.ToString(), u.latitud, u.longitud,
					notificaciones = u.notificaciones.ToString(), soloamigos = u.soloamigos.ToString(),
					u.tokens, u.adminComentarios
				}), "application/json");
			});

			app.MapGet("/GetVistoBienvenida", (HttpRequest q) => Respuesta.D(almacen.Usuario(q.QI("codigo"))?.vistoBienvenida ?? false));

			app.MapGet("/SetVistoBienvenida", (HttpRequest q) =>
			{
				Usuario u = almacen.Usuario(q.QI("codigo"));
				if (u != null) u.vistoBienvenida = true;
				return Respuesta.D(u != null);
			});

			app.MapGet("/Get_bienvenida", (HttpRequest q) =>
				Respuesta.D(almacen.Valor("bienvenida")[q.Q("idioma") == "1" ? "es" : "en"].GetValue<string>()));
		}
	}
}
