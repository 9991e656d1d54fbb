// Part of the replacement of the app's web service: the affinities (interests) endpoints.
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servicio
{
	/// <summary>The affinities (interests), in both languages, and each member's own.</summary>
	public static class RutasAfinidades
	{
		public class Afinidad
		{
			public int codigo;
			public string es;
			public string en;
			public string Texto(string idioma) { return idioma == "1" ? es : en; }
		}

		public static void Mapear(WebApplication app, Almacen almacen)
		{
			List<Afinidad> Todas() { return almacen.Tabla<Afinidad>("afinidades"); }

			app.MapGet("/Get_afinidades", (HttpRequest q) =>
				Respuesta.D(Todas().Select(a => new { a.codigo, texto = a.Texto(q.Q("idioma")) }).ToList()));

			app.MapGet("/Get_afinidades_usuario", (HttpRequest q) =>
			{
				Usuario u = almacen.Usuario(q.QI("codUsuario"));
				var lista = u == null ? new List<object>() : Todas().Where(a => u.afinidades.Contains(a.codigo))
					.Select(a => (object)new { codAfinidad = a.codigo, texto = a.Texto(q.Q("idioma")) }).ToList();
				return Respuesta.D(lista);
			});
		}
	}
}
