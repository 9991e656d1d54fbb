// Part of the replacement of the app's web service: my profile, settings, language and information endpoints.
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servicio
{
	/// <summary>Endpoints of my profile, photos, affinities, settings, language and information.</summary>
	public static class RutasPerfil
	{
		public static void Mapear(WebApplication app, Almacen almacen)
		{
			// A member's record, as DatosUsuario.ItemUsuario reads it (my data) and Consultas.Itemusuario (id, roleCod: a
			// specialist's picture); the service has one datos_usuario for both spellings.
			app.MapGet("/datos_usuario", (HttpRequest q) =>
			{
				Usuario u = almacen.Usuario(q.QI("codusuario"));
				var lista = new List<object>();
				if (u != null)
				{
					lista.Add(new
					{
						u.codigo, sexo = int.TryParse(u.sexo, out int sexo) ? sexo : 0, u.nombre, Email = u.email, u.apellidos, u.telefono,
						u.ubicacion, u.fechaNacimiento, rolecod = u.roleCod, u.avatar, u.fondo, senderoNatal = SenderoNatal(u.fechaNacimiento),
						u.pueblo, u.estado, u.provincia, u.descripcion1, u.descripcion2, id = u.codigo, roleCod = u.roleCod.ToString()
					});
				}
				return Respuesta.D(lista);
			});

			// The birth path: the digits of the birth date added up until one digit is left (11, 22 and 33 stay).
			app.MapGet("/get_sendero_natal", (HttpRequest q) =>
			{
				Usuario u = almacen.Usuario(q.QI("codUsuario"));
				return Respuesta.D(u == null ? "0" : SenderoNatal(u.fechaNacimiento).ToString());
			});

			app.MapGet("/Update_User", (HttpRequest q) =>
			{
				Usuario u = almacen.Usuario(q.QI("codUsuario"));
				if (u == null) return Respuesta.D(-1);
				u.nombre = q.Q("nombre");
				u.apellidos = q.Q("apellidos");
				u.telefono = q.Q("telefono");
				u.pueblo = q.Q("pueblo");
				u.provincia = q.Q("provincia");
				u.estado = q.Q("estado");
				u.ubicacion = string.Join(", ", new[] { u.pueblo, u.provincia, u.estado }.Where(s => s != string.Empty));
				u.sexo = q.QI("sexo").ToString();
				u.fechaNacimiento = q.Q("fechaNacimiento").Replace('-', '/');
				u.roleCod = q.QI("role") == 2 ? 2 : 1;
				return Respuesta.D(0);
			});

			app.MapGet("/Update_User_Especialista", (HttpRequest q) =>
			{
				Usuario u = almacen.Usuario(q.QI("codUsuario"));
				if (u == null) return Respuesta.D(-1);
				u.descripcion1 = q.Q("descripcion1");
				u.descripcion2 = q.Q("descripcion2");
				u.latitud = q.Q("latitud");
				u.longitud = q.Q("longitud");
				return Respuesta.D(0);
			});

			// The picture's raw bytes in the body; the reply is the stored name.
			app.MapPost("/SubirArchivo", async (HttpRequest q) => Respuesta.D(await Archivos.Guardar(almacen, "usuarios", q, ".jpg")));

			app.MapGet("/Update_Avatar_User", (HttpRequest q) =>
			{
				Usuario u = almacen.Usuario(q.QI("codUsuario"));
				if (u == null) return Respuesta.D(-1);
				u.avatar = q.Q("avatar");
				return Respuesta.D(0);
			});

			app.MapGet("/Update_Fondo_User", (HttpRequest q) =>
			{
				Usuario u = almacen.Usuario(q.QI("codUsuario"));
				if (u == null) return Respuesta.D(-1);
				u.fondo = q.Q("fondo");
				return Respuesta.D(0);
			});

			app.MapGet("/insert_afinidades_usuario", (HttpRequest q) =>
			{
				Usuario u = almacen.Usuario(q.QI("codusuario"));
				if (u == null) return Respuesta.D(-1);
				foreach (int c in q.QL("codigos"))
					if (!u.afinidades.Contains(c)) u.afinidades.Add(c);
				return Respuesta.D(u.afinidades.Count);
			});

			app.MapGet("/delete_afinidades_usuario", (HttpRequest q) =>
			{
				Usuario u = almacen.Usuario(q.QI("codusuario"));
				if (u == null) return Respuesta.D(-1);
				List<int> codigos = q.QL("codigos");
				u.afinidades.RemoveAll(codigos.Contains);
				return Respuesta.D(u.afinidades.Count);
			});

			app.MapGet("/Update_User_Conf", (HttpRequest q) =>
			{
				Usuario u = almacen.Usuario(q.QI("codUsuario"));
				if (u == null) return Respuesta.D(-1);
				u.notificaciones = q.Q("notificaciones") == "True";
				u.soloamigos = q.Q("soloamigos") == "True";
				u.idioma = q.QI("idioma") == 2 ? 2 : 1;
				return Respuesta.D(0);
			});

			// The new password travels in the POST body, not in the address.
			app.MapPost("/Update_Pass", async (HttpRequest q) =>
			{
				Usuario u = almacen.Usuario(q.QI("codUsuario"));
				if (u == null) return Respuesta.D(-1);
				u.pass = (await q.ReadFormAsync())["pass"].ToString();
				return Respuesta.D(0);
			});

			// Configuracion splits the reply on '@' and takes "0" as done.
			app.MapGet("/set_idioma", (HttpRequest q) =>
			{
				Usuario u = almacen.Usuario(q.QI("codigo"));
				if (u == null) return Respuesta.D("-1");
				u.idioma = q.QI("idioma") == 2 ? 2 : 1;
				return Respuesta.D("0");
			});

			app.MapGet("/Get_Informacion", () =>
			{
				var i = almacen.Valor("informacion");
				return Respuesta.D(new[]
				{
					new { contacto = i["contacto"].GetValue<string>(), politica = i["politica"].GetValue<string>(), politica2 = i["politica2"].GetValue<string>() }
				});
			});
		}

		public static int SenderoNatal(string fecha)
		{
			int n = fecha.Where(char.IsDigit).Sum(c => c - '0');
			while (n > 9 && n != 11 && n != 22 && n != 33)
				n = n.ToString().Sum(c => c - '0');
			return n;
		}
	}
}
