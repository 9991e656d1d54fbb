// Part of the replacement of the app's web service: the wall's post, reply and like endpoints.
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servicio
{
	/// <summary>Endpoints of the wall: posts, replies and likes.</summary>
	public static class RutasMuro
	{
		/// <summary>A post; organizacion marks the organisation feed's posts. megusta holds the members who like it.</summary>
		public class Comentario
		{
			public int codigo;
			public int codUsuario;
			public string texto = string.Empty;
			public string imagen = string.Empty;
			public string link = string.Empty;
			public bool organizacion;
			public List<int> megusta = new List<int>();
		}

		/// <summary>A reply to the post codComentario.</summary>
		public class Contestacion
		{
			public int codigo;
			public int codComentario;
			public int codUsuario;
			public string texto = string.Empty;
		}

		public static void Mapear(WebApplication app, Almacen almacen)
		{
			List<Comentario> Comentarios() { return almacen.Tabla<Comentario>("comentarios"); }
			List<Contestacion> Respuestas() { return almacen.Tabla<Contestacion>("respuestasComentarios"); }

			// A post as the feeds and the profiles read it, seen by the member yo; newest first.
			List<object> Lista(IEnumerable<Comentario> comentarios, int yo)
			{
				return comentarios.OrderByDescending(c => c.codigo).Select(c =>
				{
					Usuario autor = almacen.Usuario(c.codUsuario) ?? new Usuario();
					return (object)new
					{
						Codigo = c.codigo, c.codUsuario, Comentario = c.texto, MeGustas = c.megusta.Count,
						Respuestas = Respuestas().Count(r => r.codComentario == c.codigo), Imagen = c.imagen, Link = c.link,
						nikMegusta = c.megusta.Contains(yo) ? 1 : 0, privolor = c.organizacion, autor.nombre, autor.avatar,
						EGOERA = RutasMiembros.Egoera(almacen, yo, c.codUsuario), EGOERAUNION = RutasMiembros.EgoeraUnion(almacen, yo, c.codUsuario), rolecod = autor.roleCod
					};
				}).ToList();
			}

			app.MapGet("/Get_comentarios_privolor", (HttpRequest q) =>
				Respuesta.D(Lista(Comentarios().Where(c => c.organizacion), q.QI("codUsuario"))));

			app.MapGet("/Get_comentarios_todos", (HttpRequest q) =>
				Respuesta.D(Lista(Comentarios(), q.QI("codUsuario"))));

			app.MapGet("/Get_comentarios", (HttpRequest q) =>
				Respuesta.D(Lista(Comentarios().Where(c => c.codUsuario == q.QI("codigo")), q.QI("codUsuario"))));

			// The replies of a post, oldest first.
			app.MapGet("/Get_respuestas", (HttpRequest q) =>
			{
				int yo = q.QI("codUsuario");
				return Respuesta.D(Respuestas().Where(r => r.codComentario == q.QI("codigo")).OrderBy(r => r.codigo).Select(r =>
				{
					Usuario autor = almacen.Usuario(r.codUsuario) ?? new Usuario();
					return new
					{
						r.codUsuario, Respuesta = r.texto, r.codigo, autor.avatar,
						EGOERAUNION = RutasMiembros.EgoeraUnion(almacen, yo, r.codUsuario), EGOERA = RutasMiembros.Egoera(almacen, yo, r.codUsuario), rolecod = autor.roleCod
					};
				}).ToList());
			});

			// The new post's code as a quoted number; the caller reads a '-' as a failure.
			app.MapGet("/Insert_Comentario", (HttpRequest q) =>
			{
				if (almacen.Usuario(q.QI("codUsuario")) == null || q.Q("texto").Trim() == string.Empty) return Respuesta.D("-1");
				bool.TryParse(q.Q("privolor"), out bool deOrganizacion);
				var c = new Comentario
				{
					codigo = Almacen.Siguiente(Comentarios(), x => x.codigo), codUsuario = q.QI("codUsuario"),
					texto = q.Q("texto"), imagen = q.Q("imagen"), link = q.Q("link"), organizacion = deOrganizacion
				};
				Comentarios().Add(c);
				return Respuesta.D(c.codigo.ToString());
			});

			// A post's picture: the raw bytes of a JPG. The reply names the stored file; the large
			// view reads the same picture under comentarios/proba/.
			app.MapPost("/SubirArchivoComentario", async (HttpRequest q) =>
			{
				string nombre = await Archivos.Guardar(almacen, "comentarios", q, ".jpg");
				almacen.archivos["comentarios/proba/" + nombre] = almacen.archivos["comentarios/" + nombre];
				return Respuesta.D(nombre);
			});

			// The new reply's code; the caller reads a '-' as a failure.
			app.MapGet("/Insert_Respuesta", (HttpRequest q) =>
			{
				if (Comentarios().All(c => c.codigo != q.QI("codComentario")) || q.Q("texto").Trim() == string.Empty) return Respuesta.D("-1");
				var r = new Contestacion
				{
					codigo = Almacen.Siguiente(Respuestas(), x => x.codigo), codComentario = q.QI("codComentario"),
					codUsuario = q.QI("codUsuario"), texto = q.Q("texto")
				};
				Respuestas().Add(r);
				return Respuesta.D(r.codigo.ToString());
			});

			app.MapGet("/Set_MeGusta", (HttpRequest q) =>
			{
				Comentario c = Comentarios().FirstOrDefault(x => x.codigo == q.QI("codComentario"));
				if (c != null && !c.megusta.Contains(q.QI("codUsuario"))) c.megusta.Add(q.QI("codUsuario"));
				return Respuesta.D(c != null);
			});

			app.MapGet("/Set_NoMeGusta", (HttpRequest q) =>
			{
				Comentario c = Comentarios().FirstOrDefault(x => x.codigo == q.QI("codComentario"));
				if (c != null) c.megusta.Remove(q.QI("codUsuario"));
				return Respuesta.D(c != null);
			});

			// A post goes with its replies.
			app.MapGet("/Delete_Post", (HttpRequest q) =>
			{
				int codigo = q.QI("codigo");
				Respuestas().RemoveAll(r => r.codComentario == codigo);
				return Respuesta.D(Comentarios().RemoveAll(c => c.codigo == codigo) > 0);
			});

			app.MapGet("/Delete_Comentario", (HttpRequest q) =>
				Respuesta.D(Respuestas().RemoveAll(r => r.codigo == q.QI("codigo") && r.codComentario == q.QI("codComentario")) > 0));
		}
	}
}
