// Part of the replacement of the app's web service: the consultation, token and billing-data endpoints.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static Servicio.RutasChats;

namespace Servicio
{
	/// <summary>Endpoints of paid consultations, tokens, purchase logs and the specialists' service and billing data.</summary>
	public static class RutasConsultas
	{
		/// <summary>A consultation between a client (codUsuario) and a specialist; leido: its last message was read.</summary>
		public class Consulta
		{
			public int codigo;
			public int codUsuario;
			public int codEspecialista;
			public DateTime fecha;
			public bool leido = true;
			public int ultimoEmisor;
		}

		// A consultation's messages (codConversacion: the consultation) and reports are the chats' records, RutasChats.Mensaje and RutasChats.Denuncia.

		/// <summary>A line of the purchase log.</summary>
		public class LogCompra
		{
			public int codigo;
			public int codUsuario;
			public int tokensAntes;
			public int tokensDespues;
			public string estado = string.Empty;
			public DateTime fecha;
		}

		/// <summary>A specialist's billing data; the service on/off and the stated response time are the member's own.</summary>
		public class DatosFacturacion
		{
			public int codUsuario;
			public string nombre = string.Empty;
			public string apellido1 = string.Empty;
			public string apellido2 = string.Empty;
			public string dniPas = string.Empty;
			public string domicilio = string.Empty;
			public string ciudad = string.Empty;
			public string pais = string.Empty;
			public string telefono = string.Empty;
			public string email = string.Empty;
			public string numCuenta = string.Empty;
			public bool aceptaCondiciones;
		}

		/// <summary>A consultation topic (an affinity) of a specialist.</summary>
		public class Tema
		{
			public int codUsuario;
			public int codAfinidad;
		}

		public static void Mapear(WebApplication app, Almacen almacen)
		{
			List<Consulta> consultas = almacen.Tabla<Consulta>("consultas");
			List<Mensaje> mensajes = almacen.Tabla<Mensaje>("mensajesConsulta");
			List<Bloqueo> bloqueos = almacen.Tabla<Bloqueo>("bloqueosConsulta");
			List<Denuncia> denuncias = almacen.Tabla<Denuncia>("denunciasConsulta");
			List<LogCompra> logs = almacen.Tabla<LogCompra>("logsCompras");
			List<DatosFacturacion> datos = almacen.Tabla<DatosFacturacion>("datosFacturacion");
			List<Tema> temas = almacen.Tabla<Tema>("afinidadesConsultas");

			DatosFacturacion Datos(int codigo) { return datos.FirstOrDefault(x => x.codUsuario == codigo); }
			bool EnLinea(Usuario u) { return u.roleCod == 2 && u.servicioOnline; }
			Consulta Entre(int a, int b) { return consultas.FirstOrDefault(c => (c.codUsuario == a && c.codEspecialista == b) || (c.codUsuario == b && c.codEspecialista == a)); }
			int Otro(Consulta c, int yo) { return c.codUsuario == yo ? c.codEspecialista : c.codUsuario; }
			bool Bloqueado(int usuario, int amigo) { return bloqueos.Any(b => b.usuario == usuario && b.bloqueado == amigo); }
			IEnumerable<Mensaje> DeConsulta(int codigo) { return mensajes.Where(m => m.codConversacion == codigo).OrderBy(m => m.fecha).ThenBy(m => m.codigo); }
			int SinVer(Consulta c, int yo) { return mensajes.Count(m => m.codConversacion == c.codigo && m.codAmigo == yo && !m.visto); }

			// The union state of yo with otro as the lists write it, blokeatua when either blocked the other;
			// Union leaves out ezlagunaUnion, as Get_EgoeraUnion answers.
			string UnionLista(int yo, int otro)
			{
				if (almacen.Bloqueos.Any(x => (x.usuario == yo && x.bloqueado == otro) || (x.usuario == otro && x.bloqueado == yo))) return "blokeatua";
				return RutasMiembros.EgoeraUnion(almacen, yo, otro);
			}

			string Union(int yo, int otro) { string u = UnionLista(yo, otro); return u == "ezlagunaUnion" ? string.Empty : u; }

			// The reply time the specialist states in the service data form.
			string TiempoRespuesta(int especialista)
			{
				Usuario u = almacen.Usuario(especialista);
				return u == null || u.tiempoRespuesta == string.Empty ? null : u.tiempoRespuesta;
			}

			object Fila(Consulta c, int yo)
			{
				Usuario otro = almacen.Usuario(Otro(c, yo));
				Mensaje ultimo = DeConsulta(c.codigo).LastOrDefault();
				int sinVer = SinVer(c, yo);
				return new
				{
					codAmigo = otro?.codigo ?? 0, codConsulta = c.codigo, nombre = otro?.nombre ?? string.Empty, avatar = otro?.avatar ?? string.Empty,
					leido = sinVer == 0 && (c.leido || c.ultimoEmisor == yo), ultimoMensaje = ultimo?.mensaje ?? string.Empty,
					oraingoordua = (ultimo?.fecha ?? c.fecha).ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture),
					roleCod = otro?.roleCod ?? 0, znbatIrakurriGabe = sinVer, EGOERAUNION = UnionLista(yo, Otro(c, yo))
				};
			}

			IEnumerable<Consulta> DeUsuario(int yo)
			{
				return consultas.Where(c => c.codUsuario == yo || c.codEspecialista == yo).OrderByDescending(c => c.fecha);
			}

			object Lineas(IEnumerable<Mensaje> lista)
			{
				return lista.Select(m => new { m.codigo, m.codConversacion, m.codUsuario, m.codAmigo, m.mensaje, m.link, m.imagen, m.video }).ToList();
			}

			app.MapGet("/GetEspecialistas", () =>
				Respuesta.D(almacen.Usuarios.Where(EnLinea).OrderBy(u => u.nombre).Select(u => new
				{
					id = u.codigo, codigo = u.codigo.ToString(), u.nombre, u.avatar, tiempoRespuesta = TiempoRespuesta(u.codigo) ?? string.Empty
				}).ToList()));

			app.MapGet("/Get_Lista_Consultas", (HttpRequest q) =>
			{
				int yo = q.QI("codUsuario");
				return Respuesta.D(DeUsuario(yo).Select(c => Fila(c, yo)).ToList());
			});

			// A specialist finds their consultations by the client's name; a client finds the specialists by name,
			// the online ones and those they already consult, each with its consultation if there is one.
			app.MapGet("/Get_Lista_Consultas_Filtro", (HttpRequest q) =>
			{
				int yo = q.QI("codUsuario");
				string nombre = Lugares.Comparar(q.Q("nombre").Trim());
				bool Coincide(Usuario u) { return u != null && Lugares.Comparar(u.nombre + " " + u.apellidos).Contains(nombre); }
				if (almacen.Usuario(yo)?.roleCod == 2)
					return Respuesta.D(DeUsuario(yo).Where(c => Coincide(almacen.Usuario(Otro(c, yo)))).Select(c => Fila(c, yo)).ToList());
				var filas = new List<object>();
				foreach (Usuario u in almacen.Usuarios.Where(u => u.roleCod == 2 && Coincide(u)).OrderBy(u => u.nombre))
				{
					Consulta c = Entre(yo, u.codigo);
					if (c != null) filas.Add(Fila(c, yo));
					else if (EnLinea(u))
						filas.Add(new { codAmigo = u.codigo, codConsulta = 0, u.nombre, u.avatar, leido = true, ultimoMensaje = string.Empty, oraingoordua = string.Empty, u.roleCod, znbatIrakurriGabe = 0, EGOERAUNION = UnionLista(yo, u.codigo) });
				}
				return Respuesta.D(filas);
			});

			// Either member may come first (a specialist asks with the client as codEspecialista); also Get_cod_consulta.
			app.MapGet("/Get_Cod_Consulta", (HttpRequest q) =>
				Respuesta.D(Entre(q.QI("codUsuario"), q.QI("codEspecialista"))?.codigo));

			app.MapGet("/Get_Consulta", (HttpRequest q) => Respuesta.D(Lineas(DeConsulta(q.QI("codConsulta")))));

			app.MapGet("/Get_Consulta_DESC", (HttpRequest q) => Respuesta.D(Lineas(DeConsulta(q.QI("codConsulta")).Reverse())));

			// Opens the consultation of two members (the specialist is the one with role 2) or gives the one they have.
			app.MapGet("/Insert_Lista_Consulta", (HttpRequest q) =>
			{
				Usuario a = almacen.Usuario(q.QI("codUsuario")), b = almacen.Usuario(q.QI("codAmigo"));
				if (a == null || b == null || a == b) return Respuesta.D(-1);
				Consulta c = Entre(a.codigo, b.codigo);
				if (c == null)
				{
					bool aEspecialista = a.roleCod == 2 && b.roleCod != 2;
					c = new Consulta
					{
						codigo = Almacen.Siguiente(consultas, x => x.codigo), codUsuario = aEspecialista ? b.codigo : a.codigo,
						codEspecialista = aEspecialista ? a.codigo : b.codigo, fecha = DateTime.Now
					};
					consultas.Add(c);
				}
				return Respuesta.D(c.codigo);
			});

			app.MapGet("/Insert_Mensaje_Consulta", (HttpRequest q) =>
			{
				Consulta c = consultas.FirstOrDefault(x => x.codigo == q.QI("codConsulta"));
				int de = q.QI("codUsuario");
				var m = new Mensaje { codConversacion = c?.codigo ?? 0, codUsuario = de, mensaje = q.Q("mensaje"), link = q.Q("link"), imagen = q.Q("imagen"), video = q.Q("video"), fecha = DateTime.Now };
				if (c == null || (c.codUsuario != de && c.codEspecialista != de)) return Respuesta.D(-1);
				m.codAmigo = Otro(c, de);
				if (Bloqueado(de, m.codAmigo) || Bloqueado(m.codAmigo, de)) return Respuesta.D(-1);
				if (m.mensaje.Trim() == string.Empty && m.link == string.Empty && m.imagen == string.Empty && m.video == string.Empty) return Respuesta.D(-1);
				m.codigo = Almacen.Siguiente(mensajes, x => x.codigo);
				mensajes.Add(m);
				return Respuesta.D(m.codigo);
			});

			// The consultation got a message from codUsuario: it moves up and is unread.
			app.MapGet("/Update_Consulta", (HttpRequest q) =>
			{
				Consulta c = consultas.FirstOrDefault(x => x.codigo == q.QI("codConsulta"));
				if (c == null) return Respuesta.D(false);
				c.fecha = DateTime.Now;
				c.ultimoEmisor = q.QI("codUsuario");
				c.leido = false;
				return Respuesta.D(true);
			});

			app.MapGet("/update_consulta_leido", (HttpRequest q) =>
			{
				Consulta c = consultas.FirstOrDefault(x => x.codigo == q.QI("codConsulta"));
				if (c != null) c.leido = true;
				return Respuesta.D(c != null);
			});

			// codUsuario has seen every message sent to them in the consultation.
			app.MapGet("/Set_visto_consulta", (HttpRequest q) =>
			{
				List<Mensaje> nuevos = mensajes.Where(m => m.codConversacion == q.QI("codConsulta") && m.codAmigo == q.QI("codUsuario") && !m.visto).ToList();
				foreach (Mensaje m in nuevos) m.visto = true;
				return Respuesta.D(nuevos.Count);
			});

			app.MapGet("/Comprobar_Especialista", (HttpRequest q) =>
				Respuesta.D(almacen.Usuario(q.QI("codUsuario"))?.roleCod == 2 ? "espezialista" : string.Empty));

			// "True" when codUsuario has blocked codAmigo in consultations.
			app.MapGet("/Comprobar_Usuario_consulta", (HttpRequest q) =>
				Respuesta.D(Bloqueado(q.QI("codUsuario"), q.QI("codAmigo")) ? "True" : "False"));

			app.MapGet("/Bloquear_Usuario_consulta", (HttpRequest q) =>
			{
				int usuario = q.QI("codUsuario"), amigo = q.QI("codAmigo");
				if (almacen.Usuario(usuario) == null || almacen.Usuario(amigo) == null) return Respuesta.D(false);
				if (!Bloqueado(usuario, amigo)) bloqueos.Add(new Bloqueo { usuario = usuario, bloqueado = amigo });
				return Respuesta.D(true);
			});

			app.MapGet("/Desbloquear_Usuario_consulta", (HttpRequest q) =>
				Respuesta.D(bloqueos.RemoveAll(b => b.usuario == q.QI("codUsuario") && b.bloqueado == q.QI("codAmigo")) > 0));

			app.MapGet("/Insert_Denuncia_consulta", (HttpRequest q) =>
			{
				var d = new Denuncia
				{
					codigo = Almacen.Siguiente(denuncias, x => x.codigo), codUsuario = q.QI("codUsuario"), codAmigo = q.QI("codAmigo"),
					motivo = q.Q("motivo"), tipo = q.Q("tipo"), codConversacion = q.QI("codConversacion"), fecha = DateTime.Now
				};
				if (almacen.Usuario(d.codUsuario) == null || almacen.Usuario(d.codAmigo) == null) return Respuesta.D(-1);
				denuncias.Add(d);
				return Respuesta.D(d.codigo);
			});

			app.MapGet("/Get_EgoeraUnion", (HttpRequest q) => Respuesta.D(Union(q.QI("codUsuario"), q.QI("codAmigo"))));

			app.MapGet("/GetTiempoRespuesta", (HttpRequest q) => Respuesta.D(TiempoRespuesta(q.QI("codEspecialista"))));

			app.MapGet("/Update_tokens", (HttpRequest q) =>
			{
				Usuario u = almacen.Usuario(q.QI("codUsuario"));
				if (u == null || q.QI("tokens") < 0) return Respuesta.D(-1);
				u.tokens = q.QI("tokens");
				return Respuesta.D(u.tokens);
			});

			app.MapGet("/InsertarLog", (HttpRequest q) =>
			{
				var l = new LogCompra
				{
					codigo = Almacen.Siguiente(logs, x => x.codigo), codUsuario = q.QI("codUsuario"), tokensAntes = q.QI("tokensAntes"),
					tokensDespues = q.QI("tokensDespues"), estado = q.Q("Estado"), fecha = DateTime.Now
				};
				logs.Add(l);
				return Respuesta.D(l.codigo);
			});

			app.MapGet("/GetDatosFacturacion", (HttpRequest q) =>
			{
				Usuario u = almacen.Usuario(q.QI("codUsuario"));
				DatosFacturacion f = Datos(q.QI("codUsuario")) ?? (u?.roleCod == 2 ? new DatosFacturacion { codUsuario = u.codigo } : null);
				var lista = new List<object>();
				if (f != null && u != null)
					lista.Add(new
					{
						id = f.codUsuario, f.nombre, f.apellido1, f.apellido2, f.dniPas, f.domicilio, f.ciudad, f.pais, f.telefono, f.email,
						f.numCuenta, u.tiempoRespuesta, u.servicioOnline, f.aceptaCondiciones
					});
				return Respuesta.D(lista);
			});

			app.MapGet("/Update_datos_fact", (HttpRequest q) =>
			{
				Usuario u = almacen.Usuario(q.QI("codUsuario"));
				if (u == null) return Respuesta.D(-1);
				DatosFacturacion f = Datos(u.codigo);
				if (f == null) datos.Add(f = new DatosFacturacion { codUsuario = u.codigo });
				f.nombre = q.Q("nombre"); f.apellido1 = q.Q("apellido1"); f.apellido2 = q.Q("apellido2"); f.dniPas = q.Q("dniPas");
				f.domicilio = q.Q("domicilio"); f.ciudad = q.Q("ciudad"); f.pais = q.Q("pais"); f.telefono = q.Q("telefono");
				f.email = q.Q("email"); f.numCuenta = q.Q("numCuenta");
				f.aceptaCondiciones = q.QI("aceptaCondiciones") == 1;
				u.tiempoRespuesta = q.Q("tiempoRespuesta");
				u.servicioOnline = q.QI("servicioOnline") == 1;
				return Respuesta.D(u.codigo);
			});

			app.MapGet("/Get_afinidades_consultas_especialistas", (HttpRequest q) =>
			{
				int yo = q.QI("codUsuario");
				return Respuesta.D(almacen.Tabla<RutasAfinidades.Afinidad>("afinidades").Where(a => temas.Any(t => t.codUsuario == yo && t.codAfinidad == a.codigo))
					.Select(a => new { codAfinidad = a.codigo, texto = a.Texto(q.Q("idioma")) }).ToList());
			});

			app.MapGet("/insert_afinidades_consultas_especialista", (HttpRequest q) =>
			{
				int yo = q.QI("codusuario");
				if (almacen.Usuario(yo) == null) return Respuesta.D(-1);
				int n = 0;
				foreach (int codigo in q.QL("codigos"))
					if (!temas.Any(t => t.codUsuario == yo && t.codAfinidad == codigo)) { temas.Add(new Tema { codUsuario = yo, codAfinidad = codigo }); n++; }
				return Respuesta.D(n);
			});

			app.MapGet("/delete_afinidades_consultas_especialista", (HttpRequest q) =>
			{
				int yo = q.QI("codusuario");
				List<int> codigos = q.QL("codigos");
				return Respuesta.D(temas.RemoveAll(t => t.codUsuario == yo && codigos.Contains(t.codAfinidad)));
			});
		}
	}
}
