// Part of the replacement of the app's web service: members, friendships, union and ratings endpoints.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servicio
{
	/// <summary>Endpoints of members, friendships, union, ratings and the specialists' profile data.</summary>
	public static class RutasMiembros
	{
		/// <summary>usuario asked amigo for a union; both ways make the union.</summary>
		public class Union
		{
			public int usuario;
			public int amigo;
		}

		/// <summary>usuario put descartado aside among the union candidates.</summary>
		public class Descarte
		{
			public int usuario;
			public int descartado;
		}

		/// <summary>usuario's rating of especialista, 2 to 10 (two points a star).</summary>
		public class Puntos
		{
			public int especialista;
			public int usuario;
			public int puntos;
		}

		/// <summary>A member's profile as another member sees it (the union list spells the birth date in lower case).</summary>
		public class Ficha
		{
			public int codigo;
			public string nombre;
			public string ubicacion;
			public string fechaNacimiento;
			public string fechanacimiento;
			public int roleCod;
			public string avatar;
			public string fondo;
			public int porcentaje;
			public int senderoNatal;
			public string compatibilidad;
			public string pueblo;
			public string estado;
			public string EGOERA;
			public string EGOERAUNION;
		}

		public static void Mapear(WebApplication app, Almacen almacen)
		{
			List<Union> uniones = almacen.Tabla<Union>("uniones");
			List<Descarte> descartes = almacen.Tabla<Descarte>("descartes");
			List<Puntos> puntos = almacen.Tabla<Puntos>("puntos");
			List<RutasAfinidades.Afinidad> afinidades = almacen.Tabla<RutasAfinidades.Afinidad>("afinidades");

			bool Amigos(int a, int b) { return RutasMiembros.Amigos(almacen, a, b); }
			bool Solicitud(int de, int a) { return RutasMiembros.Solicitud(almacen, de, a); }
			bool Bloquea(int a, int b) { return almacen.Bloqueos.Any(x => x.usuario == a && x.bloqueado == b); }
			bool PideUnion(int de, int a) { return RutasMiembros.PideUnion(almacen, de, a); }
			string Egoera(int yo, int otro) { return RutasMiembros.Egoera(almacen, yo, otro); }
			string EgoeraUnion(int yo, int otro) { return RutasMiembros.EgoeraUnion(almacen, yo, otro); }
			// "true" when I blocked the member, "false" when a friendship or request joins us, else empty.
			string Bloqueado(int yo, int otro) { return Bloquea(yo, otro) ? "true" : Egoera(yo, otro) != "ezlaguna" ? "false" : string.Empty; }

			int Porcentaje(Usuario a, Usuario b)
			{
				int todas = a.afinidades.Union(b.afinidades).Count();
				return todas == 0 ? 0 : (int)Math.Round(100.0 * a.afinidades.Intersect(b.afinidades).Count() / todas);
			}

			string Compatibilidad(Usuario a, Usuario b, string idioma)
			{
				List<string> comunes = afinidades.Where(x => a.afinidades.Contains(x.codigo) && b.afinidades.Contains(x.codigo)).Select(x => x.Texto(idioma)).ToList();
				int todas = a.afinidades.Union(b.afinidades).Count();
				if (comunes.Count == 0) return idioma == "1" ? "No compartís ninguna afinidad." : "You share no affinities.";
				return (idioma == "1" ? "Compartís " + comunes.Count + " de " + todas + " afinidades: " : "You share " + comunes.Count + " of " + todas + " affinities: ")
					+ string.Join(", ", comunes) + ".";
			}

			// A member's profile as seen by another, in the form Get_datos_Usuario and the union calls give.
			Ficha Ficha(Usuario yo, Usuario u, string idioma)
			{
				string fecha = Fecha(u.fechaNacimiento);
				return new Ficha
				{
					codigo = u.codigo, nombre = u.nombre, ubicacion = u.ubicacion, fechaNacimiento = fecha, fechanacimiento = fecha, roleCod = u.roleCod,
					avatar = u.avatar, fondo = u.fondo, porcentaje = Porcentaje(yo, u), senderoNatal = RutasPerfil.SenderoNatal(u.fechaNacimiento),
					compatibilidad = Compatibilidad(yo, u, idioma), pueblo = u.pueblo, estado = u.estado,
					EGOERA = Egoera(yo.codigo, u.codigo), EGOERAUNION = EgoeraUnion(yo.codigo, u.codigo)
				};
			}

			// The members another member may meet: everyone but the admins and the organisation.
			IEnumerable<Usuario> Miembros(int yo) { return almacen.Usuarios.Where(u => u.codigo != yo && (u.roleCod == 1 || u.roleCod == 2)); }

			object Fila(int yo, Usuario u, int tipo)
			{
				return new { u.codigo, u.nombre, u.avatar, u.roleCod, bloqueado = Bloqueado(yo, u.codigo), tipo };
			}

			// The member list, with the filter's parameters when Filtro sends them.
			app.MapGet("/Get_Usuarios", (HttpRequest q) =>
			{
				int yo = q.QI("codUsuario");
				IEnumerable<Usuario> lista = Miembros(yo);
				string nombre = Lugares.Comparar(q.Q("nombre").Trim());
				if (nombre != string.Empty) lista = lista.Where(u => Lugares.Comparar(u.nombre + " " + u.apellidos).Contains(nombre));
				DateTime? max = FechaFiltro(q.Q("fechaNacimientoMax")), min = FechaFiltro(q.Q("fechaNacimientoMin"));
				if (max != null) lista = lista.Where(u => Nacimiento(u.fechaNacimiento) is DateTime f && f <= max);
				if (min != null) lista = lista.Where(u => Nacimiento(u.fechaNacimiento) is DateTime f && f >= min);
				foreach (string lugar in new[] { q.Q("pueblo"), q.Q("provincia"), q.Q("estado") }.Select(l => Lugares.Comparar(l.Trim())).Where(l => l != string.Empty))
					lista = lista.Where(u => u.ubicacion.Split(',').Concat(new[] { u.pueblo, u.provincia, u.estado }).Any(p => Lugares.Comparar(p.Trim()) == lugar)).ToList();
				int rol = q.Q("rolecod") == string.Empty ? -1 : q.QI("rolecod");
				if (rol == 1 || rol == 2) lista = lista.Where(u => u.roleCod == rol);
				if (q.Q("bloqueado") == "1") lista = lista.Where(u => Bloquea(yo, u.codigo));
				if (q.Q("bloqueado") == "0") lista = lista.Where(u => !Bloquea(yo, u.codigo));
				if (q.Q("sexo") == "1" || q.Q("sexo") == "2") lista = lista.Where(u => u.sexo == q.Q("sexo"));
				List<int> codigos = q.QL("listCodigos");
				if (codigos.Count > 0) lista = lista.Where(u => u.afinidades.Any(codigos.Contains));
				return Respuesta.D(lista.OrderBy(u => Lugares.Comparar(u.nombre)).ThenBy(u => u.codigo).Select(u => new
				{
					u.codigo, u.nombre, u.avatar, u.roleCod, bloqueado = Bloqueado(yo, u.codigo), EGOERA = Egoera(yo, u.codigo), EGOERAUNION = EgoeraUnion(yo, u.codigo)
				}).ToList());
			});

			// The earliest and latest birth dates of the members, "dd/MM/yyyy-dd/MM/yyyy", for the filter's age range.
			app.MapGet("/Get_Fechas", (HttpRequest q) =>
			{
				List<DateTime> fechas = almacen.Usuarios.Where(u => u.roleCod == 1 || u.roleCod == 2)
					.Select(u => Nacimiento(u.fechaNacimiento)).Where(f => f != null).Select(f => f.Value).ToList();
				if (fechas.Count == 0) return Respuesta.D(string.Empty);
				return Respuesta.D(fechas.Min().ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "-" + fechas.Max().ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));
			});

			app.MapGet("/Get_amigos", (HttpRequest q) =>
			{
				int yo = q.QI("codUsuario");
				return Respuesta.D(Miembros(yo).Where(u => Amigos(yo, u.codigo)).OrderBy(u => Lugares.Comparar(u.nombre)).Select(u => Fila(yo, u, 0)).ToList());
			});

			// The requests I have received; tipo 1 when that member also asked me for a union.
			app.MapGet("/Get_solicitudes", (HttpRequest q) =>
			{
				int yo = q.QI("codUsuario");
				return Respuesta.D(almacen.Relaciones.Where(r => r.estado == "solicitud" && r.amigo == yo).Select(r => almacen.Usuario(r.usuario))
					.Where(u => u != null).Select(u => Fila(yo, u, PideUnion(u.codigo, yo) ? 1 : 0)).ToList());
			});

			app.MapGet("/Get_cuantas_solicitudes", (HttpRequest q) =>
			{
				int yo = q.QI("codUsuario");
				return Respuesta.D(almacen.Relaciones.Count(r => r.estado == "solicitud" && r.amigo == yo && almacen.Usuario(r.usuario) != null).ToString());
			});

			app.MapGet("/lagun_egoera_Union", (HttpRequest q) =>
			{
				Usuario otro = almacen.Usuario(q.QI("codAmigo"));
				var lista = new List<object>();
				if (otro != null) lista.Add(new { EGOERA = EgoeraUnion(q.QI("codUsuario"), otro.codigo), rolecod = otro.roleCod.ToString() });
				return Respuesta.D(lista);
			});

			// A request to a member; when that member had asked me already, we become friends.
			IResult PedirAmistad(HttpRequest q)
			{
				int yo = q.QI("codUsuario"), otro = q.QI("codAmigo");
				if (yo == otro || almacen.Usuario(yo) == null || almacen.Usuario(otro) == null || Amigos(yo, otro)) return Respuesta.D(false);
				if (Solicitud(otro, yo))
				{
					almacen.Relaciones.RemoveAll(r => r.estado == "solicitud" && r.usuario == otro && r.amigo == yo);
					almacen.Relaciones.Add(new Relacion { usuario = otro, amigo = yo, estado = "amigo" });
				}
				else if (!Solicitud(yo, otro))
					almacen.Relaciones.Add(new Relacion { usuario = yo, amigo = otro, estado = "solicitud" });
				return Respuesta.D(true);
			}
			app.MapGet("/set_amigo", PedirAmistad);
			app.MapGet("/set_amigo_no_notificado", PedirAmistad);

			// Ends what codusuario started with codamigo (friendship or request); the app calls it both ways.
			app.MapGet("/Eliminar_amigo", (HttpRequest q) =>
			{
				int yo = q.QI("codUsuario"), otro = q.QI("codAmigo");
				return Respuesta.D(almacen.Relaciones.RemoveAll(r => r.usuario == yo && r.amigo == otro) > 0);
			});

			app.MapGet("/set_amigo_union", (HttpRequest q) =>
			{
				int yo = q.QI("codUsuario"), otro = q.QI("codAmigo");
				if (yo == otro || almacen.Usuario(yo) == null || almacen.Usuario(otro) == null || PideUnion(yo, otro)) return Respuesta.D(false);
				uniones.Add(new Union { usuario = yo, amigo = otro });
				return Respuesta.D(true);
			});

			app.MapGet("/Get_datos_Usuario", (HttpRequest q) =>
			{
				Usuario yo = almacen.Usuario(q.QI("codUsuario")), u = almacen.Usuario(q.QI("codAmigo"));
				var lista = new List<Ficha>();
				if (yo != null && u != null) lista.Add(Ficha(yo, u, yo.idioma.ToString()));
				return Respuesta.D(lista);
			});

			// The union candidates: members not discarded, not blocked either way and not united with me yet, best match first.
			app.MapGet("/Get_Union_Datos", (HttpRequest q) =>
			{
				Usuario yo = almacen.Usuario(q.QI("codUsuario"));
				if (yo == null) return Respuesta.D(new List<Ficha>());
				return Respuesta.D(Miembros(yo.codigo)
					.Where(u => !descartes.Any(x => x.usuario == yo.codigo && x.descartado == u.codigo) && !Bloquea(yo.codigo, u.codigo) && !Bloquea(u.codigo, yo.codigo)
						&& EgoeraUnion(yo.codigo, u.codigo) != "lagunaUnion")
					.OrderByDescending(u => Porcentaje(yo, u)).ThenBy(u => u.codigo).Select(u => Ficha(yo, u, q.Q("idioma"))).ToList());
			});

			app.MapGet("/Get_Union_Datos_Usuario", (HttpRequest q) =>
			{
				Usuario u = almacen.Usuario(q.QI("codUsuario")), yo = almacen.Usuario(q.QI("codAmigo"));
				var lista = new List<Ficha>();
				if (yo != null && u != null) lista.Add(Ficha(yo, u, q.Q("idioma")));
				return Respuesta.D(lista);
			});

			app.MapGet("/Descartar_Union", (HttpRequest q) =>
			{
				int yo = q.QI("codUsuario"), otro = q.QI("codAmigo");
				if (descartes.Any(x => x.usuario == yo && x.descartado == otro)) return Respuesta.D(false);
				descartes.Add(new Descarte { usuario = yo, descartado = otro });
				return Respuesta.D(true);
			});

			app.MapGet("/Descartar_Reset", (HttpRequest q) => Respuesta.D(descartes.RemoveAll(x => x.usuario == q.QI("codUsuario")) > 0));

			// My rating of the specialist as a quoted number, "0" when I have not rated.
			app.MapGet("/Get_Puntos_Especialista_ByUser", (HttpRequest q) =>
				Respuesta.D((puntos.FirstOrDefault(p => p.especialista == q.QI("codEspecialista") && p.usuario == q.QI("codUsuario"))?.puntos ?? 0).ToString()));

			app.MapGet("/Insert_Puntos_Especialista_ByUser", (HttpRequest q) =>
			{
				int esp = q.QI("codEspecialista"), yo = q.QI("codUsuario"), n = q.QI("puntuak");
				if (almacen.Usuario(esp)?.roleCod != 2 || almacen.Usuario(yo) == null || n < 1 || n > 10 || puntos.Any(p => p.especialista == esp && p.usuario == yo))
					return Respuesta.D(false);
				puntos.Add(new Puntos { especialista = esp, usuario = yo, puntos = n });
				return Respuesta.D(true);
			});

			app.MapGet("/Update_Puntos_Especialista_ByUser", (HttpRequest q) =>
			{
				Puntos p = puntos.FirstOrDefault(x => x.especialista == q.QI("codEspecialista") && x.usuario == q.QI("codUsuario"));
				int n = q.QI("puntuak");
				if (p == null || n < 1 || n > 10) return Respuesta.D(false);
				p.puntos = n;
				return Respuesta.D(true);
			});

			// The average (0 to 10, one decimal) and the number of ratings; always one row.
			app.MapGet("/Datos_Puntos_Especialista", (HttpRequest q) =>
			{
				List<int> votos = puntos.Where(p => p.especialista == q.QI("codEspecialista")).Select(p => p.puntos).ToList();
				double media = votos.Count == 0 ? 0 : Math.Round(votos.Average(), 1);
				return Respuesta.D(new List<object> { new { media, votos = votos.Count } });
			});

			// The specialist's description in the language asked for (descripcion1 Spanish, descripcion2 English).
			app.MapGet("/Get_informacion_especialista", (HttpRequest q) =>
			{
				Usuario u = almacen.Usuario(q.QI("codusuario"));
				return Respuesta.D(u == null ? string.Empty : q.Q("idioma") == "1" ? u.descripcion1 : u.descripcion2);
			});

			app.MapGet("/Get_tiempo_respuesta", (HttpRequest q) =>
			{
				Usuario u = almacen.Usuario(q.QI("codUsuario"));
				return Respuesta.D(u == null || u.tiempoRespuesta == string.Empty ? "-1" : u.tiempoRespuesta);
			});

			// The caller looks for the text "True".
			app.MapGet("/Get_Servicio_Online_Especialista", (HttpRequest q) =>
				Respuesta.D(almacen.Usuario(q.QI("codUsuario"))?.servicioOnline == true ? "True" : "False"));
		}

		public static bool Amigos(Almacen almacen, int a, int b)
		{
			return almacen.Relaciones.Any(r => r.estado == "amigo" && (r.usuario == a && r.amigo == b || r.usuario == b && r.amigo == a));
		}

		public static bool Solicitud(Almacen almacen, int de, int a)
		{
			return almacen.Relaciones.Any(r => r.estado == "solicitud" && r.usuario == de && r.amigo == a);
		}

		public static bool PideUnion(Almacen almacen, int de, int a)
		{
			return almacen.Tabla<Union>("uniones").Any(x => x.usuario == de && x.amigo == a);
		}

		/// <summary>The friend state as the scripts name it: laguna (friends), eskaera (a request either way), ezlaguna.</summary>
		public static string Egoera(Almacen almacen, int yo, int otro)
		{
			return Amigos(almacen, yo, otro) ? "laguna" : Solicitud(almacen, yo, otro) || Solicitud(almacen, otro, yo) ? "eskaera" : "ezlaguna";
		}

		/// <summary>The union state: lagunaUnion (both asked), eskaeraUnion (yo asked), ezlagunaUnion.</summary>
		public static string EgoeraUnion(Almacen almacen, int yo, int otro)
		{
			return PideUnion(almacen, yo, otro) ? (PideUnion(almacen, otro, yo) ? "lagunaUnion" : "eskaeraUnion") : "ezlagunaUnion";
		}

		/// <summary>A "dd/MM/yyyy" birth date, or null.</summary>
		private static DateTime? Nacimiento(string fecha)
		{
			return DateTime.TryParseExact(fecha.Split(' ')[0], "d/M/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime f) ? f : (DateTime?)null;
		}

		/// <summary>The filter's "yyyy-M-d" limits, or null.</summary>
		private static DateTime? FechaFiltro(string fecha)
		{
			return DateTime.TryParseExact(fecha, "yyyy-M-d", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime f) ? f : (DateTime?)null;
		}

		/// <summary>A birth date as /Date(ms)/, at noon UTC so that every time zone reads the same day.</summary>
		private static string Fecha(string fecha)
		{
			DateTime? f = Nacimiento(fecha);
			return f == null ? string.Empty : Respuesta.Fecha(new DateTime(f.Value.Year, f.Value.Month, f.Value.Day, 12, 0, 0, DateTimeKind.Utc));
		}
	}
}
