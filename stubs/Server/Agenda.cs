// Part of the replacement of the app's web service: the agenda's event endpoints.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servicio
{
	/// <summary>Endpoints of the agenda's events.</summary>
	public static class RutasAgenda
	{
		/// <summary>An event of a member's agenda: a day, a start and an end time (HH:mm), a town and interests.</summary>
		public class Evento
		{
			public int codigo;
			public int codUsuario;
			public string titulo = string.Empty;
			public string descripcion = string.Empty;
			public DateTime fecha;
			public string inicio = "00:00";
			public string fin = "00:00";
			public string ubicacion = string.Empty;
			public List<int> afinidades = new List<int>();
		}

		public static void Mapear(WebApplication app, Almacen almacen)
		{
			List<Evento> Eventos() { return almacen.Tabla<Evento>("eventos"); }

			// The month's events of one member (codUsuario, 0 for everyone's); a filter adds nombre (title or
			// owner), amigos=si (owners who are friends of codLogueado), afinidades (any of them) and ubicacion.
			app.MapGet("/GetAgendaByEspecialista", (HttpRequest q) =>
			{
				if (!Dia(q.Q("fechaini"), out DateTime desde) || !Dia(q.Q("fechafin"), out DateTime hasta))
					return Respuesta.D(new List<object>());
				int codUsuario = q.QI("codUsuario");
				string nombre = Lugares.Comparar(q.Q("nombre").Trim());
				string ubicacion = Lugares.Comparar(q.Q("ubicacion").Trim());
				List<int> afinidades = q.QL("afinidades");
				int logueado = q.QI("codLogueado");
				IEnumerable<Evento> eventos = Eventos().Where(e => e.fecha.Date >= desde && e.fecha.Date <= hasta && (codUsuario == 0 || e.codUsuario == codUsuario));
				if (nombre != string.Empty)
					eventos = eventos.Where(e => Lugares.Comparar(e.titulo).Contains(nombre) || Lugares.Comparar(Nombre(almacen.Usuario(e.codUsuario))).Contains(nombre));
				if (q.Q("amigos") == "si")
					eventos = eventos.Where(e => almacen.Relaciones.Any(r => r.estado == "amigo"
						&& ((r.usuario == logueado && r.amigo == e.codUsuario) || (r.amigo == logueado && r.usuario == e.codUsuario))));
				if (afinidades.Count > 0)
					eventos = eventos.Where(e => e.afinidades.Any(afinidades.Contains));
				if (ubicacion != string.Empty)
					eventos = eventos.Where(e => Lugares.Comparar(e.ubicacion) == ubicacion);
				return Respuesta.D(eventos.OrderBy(e => e.fecha).ThenBy(e => e.inicio).Select(e => new
				{
					codigo = e.codigo.ToString(), e.titulo,
					fechaini = e.fecha.ToString("dd/MM/yyyy") + " " + e.inicio,
					fechafin = e.fecha.ToString("dd/MM/yyyy") + " " + e.fin,
					e.descripcion
				}).ToList());
			});

			// One event with its owner; "-1" when there is none.
			app.MapGet("/CargarEvento", (HttpRequest q) =>
			{
				Evento e = Eventos().FirstOrDefault(x => x.codigo == q.QI("codEvento"));
				if (e == null) return Respuesta.D("-1");
				Usuario u = almacen.Usuario(e.codUsuario);
				return Respuesta.D(new List<object>
				{
					new
					{
						codigo = e.codigo.ToString(), e.titulo, fecha = e.fecha.ToString("dd/MM/yyyy"), e.inicio, e.fin, e.descripcion,
						codUsuario = e.codUsuario.ToString(), nombre = Nombre(u), avatar = u?.avatar ?? string.Empty, e.ubicacion
					}
				});
			});

			app.MapGet("/CargarAfinidadesByEvento", (HttpRequest q) =>
			{
				Evento e = Eventos().FirstOrDefault(x => x.codigo == q.QI("codEvento"));
				List<RutasAfinidades.Afinidad> todas = almacen.Tabla<RutasAfinidades.Afinidad>("afinidades");
				var lista = e == null ? new List<object>() : todas.Where(a => e.afinidades.Contains(a.codigo))
					.Select(a => (object)new { codAfinidad = a.codigo, texto = a.Texto(q.Q("idioma")) }).ToList();
				return Respuesta.D(lista);
			});

			// The new event's code; a negative code when the member or the times are wrong.
			app.MapGet("/Insert_Evento", (HttpRequest q) =>
			{
				var e = new Evento { codUsuario = q.QI("codUsuario") };
				if (almacen.Usuario(e.codUsuario) == null) return Respuesta.D("-1");
				if (!Rellenar(e, q)) return Respuesta.D("-2");
				e.codigo = Almacen.Siguiente(Eventos(), x => x.codigo);
				Eventos().Add(e);
				return Respuesta.D(e.codigo.ToString());
			});

			// Only the owner changes the event.
			app.MapGet("/Update_Evento", (HttpRequest q) =>
			{
				Evento e = Eventos().FirstOrDefault(x => x.codigo == q.QI("codEvento"));
				if (e == null || e.codUsuario != q.QI("codUsuario")) return Respuesta.D("-1");
				var nuevo = new Evento { codigo = e.codigo, codUsuario = e.codUsuario };
				if (!Rellenar(nuevo, q)) return Respuesta.D("-2");
				Eventos()[Eventos().IndexOf(e)] = nuevo;
				return Respuesta.D(e.codigo.ToString());
			});

			app.MapGet("/Delete_Evento", (HttpRequest q) => Respuesta.D(Eventos().RemoveAll(x => x.codigo == q.QI("codEvento")) > 0));
		}

		/// <summary>The event's fields from Insert_Evento's or Update_Evento's query; false when a date or time is wrong.</summary>
		private static bool Rellenar(Evento e, HttpRequest q)
		{
			const string formato = "dd/MM/yyyy HH:mm";
			if (!DateTime.TryParseExact(q.Q("data"), "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime fecha)
				|| !DateTime.TryParseExact(q.Q("horainicio"), formato, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime inicio)
				|| !DateTime.TryParseExact(q.Q("horafin"), formato, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime fin))
				return false;
			e.fecha = fecha;
			e.inicio = inicio.ToString("HH:mm");
			e.fin = fin.ToString("HH:mm");
			e.titulo = q.Q("titulo").Trim();
			e.descripcion = q.Q("descripcion").Trim();
			e.ubicacion = q.Q("ubicacion").Trim();
			e.afinidades = q.QL("afinidades").Distinct().ToList();
			return true;
		}

		/// <summary>A day written yyyy-M-d, as the calendars send it.</summary>
		private static bool Dia(string texto, out DateTime dia)
		{
			return DateTime.TryParseExact(texto, "yyyy-M-d", CultureInfo.InvariantCulture, DateTimeStyles.None, out dia);
		}

		private static string Nombre(Usuario u)
		{
			return u == null ? string.Empty : (u.nombre + " " + u.apellidos).Trim();
		}
	}
}
