// Part of the replacement of the app's web service: the chat endpoints.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servicio
{
	/// <summary>Endpoints of chats: conversations, messages, blocks and reports.</summary>
	public static class RutasChats
	{
		/// <summary>A conversation between two members.</summary>
		public class Conversacion
		{
			public int codigo;
			public int usuario;
			public int amigo;
			public DateTime fecha;
		}

		/// <summary>
		/// A message from codUsuario to codAmigo: visto once the receiver has seen it (unread marks), leido
		/// once it reached the receiver's open conversation, notificado once it was raised as a notification.
		/// </summary>
		public class Mensaje
		{
			public int codigo;
			public int codConversacion;
			public int codUsuario;
			public int codAmigo;
			public string mensaje = string.Empty;
			public string link = string.Empty;
			public string imagen = string.Empty;
			public string video = string.Empty;
			public DateTime fecha;
			public bool visto;
			public bool leido;
			public bool notificado;
		}

		public class Denuncia
		{
			public int codigo;
			public int codUsuario;
			public int codAmigo;
			public int codConversacion;
			public string tipo = string.Empty;
			public string motivo = string.Empty;
			public DateTime fecha;
		}

		public static void Mapear(WebApplication app, Almacen almacen)
		{
			List<Conversacion> conversaciones = almacen.Tabla<Conversacion>("conversaciones");
			List<Mensaje> mensajes = almacen.Tabla<Mensaje>("mensajes");
			List<Denuncia> denuncias = almacen.Tabla<Denuncia>("denuncias");

			Conversacion Conversacion(int codigo) { return conversaciones.FirstOrDefault(c => c.codigo == codigo); }
			Conversacion DeLosDos(int a, int b)
			{
				return conversaciones.FirstOrDefault(c => (c.usuario == a && c.amigo == b) || (c.usuario == b && c.amigo == a));
			}
			IEnumerable<Mensaje> De(int conversacion) { return mensajes.Where(m => m.codConversacion == conversacion); }
			string Nombre(Usuario u) { return u == null ? string.Empty : (u.nombre + " " + u.apellidos).Trim(); }

			// One row a conversation of the member, the latest first; unread counts are the friend's messages
			// the member has not seen.
			List<object> Filas(int codUsuario, string nombre)
			{
				DateTime ahora = DateTime.Now;
				return conversaciones.Where(c => c.usuario == codUsuario || c.amigo == codUsuario)
					.Select(c => new { c, amigo = almacen.Usuario(c.usuario == codUsuario ? c.amigo : c.usuario), ultimo = De(c.codigo).OrderBy(m => m.fecha).LastOrDefault() })
					.Where(x => x.amigo != null && (nombre == null || Nombre(x.amigo).Contains(nombre, StringComparison.OrdinalIgnoreCase)))
					.OrderByDescending(x => x.ultimo == null || x.ultimo.fecha < x.c.fecha ? x.c.fecha : x.ultimo.fecha)
					.Select(x =>
					{
						int sinVer = De(x.c.codigo).Count(m => m.codAmigo == codUsuario && !m.visto);
						return (object)new
						{
							codAmigo = x.amigo.codigo, codConversacion = x.c.codigo, nombre = Nombre(x.amigo), x.amigo.avatar,
							leido = sinVer == 0, ultimoMensaje = x.ultimo == null ? string.Empty : Respuesta.Fecha(x.ultimo.fecha),
							oraingoordua = Respuesta.Fecha(ahora), x.amigo.roleCod, znbatIrakurriGabe = sinVer,
							EGOERAUNION = RutasMiembros.EgoeraUnion(almacen, codUsuario, x.amigo.codigo)
						};
					}).ToList();
			}

			object Item(Mensaje m)
			{
				return new { m.codigo, m.codConversacion, m.codUsuario, m.codAmigo, m.mensaje, m.link, m.imagen, m.video };
			}

			async Task<IResult> Subir(HttpRequest q, string extension)
			{
				return Respuesta.D(await Archivos.Guardar(almacen, "chat", q, extension));
			}

			app.MapGet("/Get_Lista_chats", (HttpRequest q) => Respuesta.D(Filas(q.QI("codUsuario"), null)));

			app.MapGet("/Get_Lista_chats_filtro", (HttpRequest q) => Respuesta.D(Filas(q.QI("codUsuario"), q.Q("nombre"))));

			app.MapGet("/ultimo_mensaje", (HttpRequest q) => Respuesta.D(Filas(q.QI("codUsuario"), null)));

			// The newest message first: the app puts each one on top, so the first ends at the bottom.
			app.MapGet("/Get_conversacion", (HttpRequest q) =>
				Respuesta.D(De(q.QI("codConversacion")).OrderByDescending(m => m.fecha).ThenByDescending(m => m.codigo).Select(Item).ToList()));

			app.MapGet("/Get_cod_conversacion", (HttpRequest q) => Respuesta.D(DeLosDos(q.QI("codUsuario"), q.QI("codAmigo"))?.codigo));

			app.MapGet("/insert_lista_chat", (HttpRequest q) =>
			{
				Conversacion c = DeLosDos(q.QI("codUsuario"), q.QI("codAmigo"));
				if (c == null)
				{
					c = new Conversacion { codigo = Almacen.Siguiente(conversaciones, x => x.codigo), usuario = q.QI("codUsuario"), amigo = q.QI("codAmigo"), fecha = DateTime.Now };
					conversaciones.Add(c);
				}
				return Respuesta.D(c.codigo);
			});

			// Opening a conversation from a profile: the friend's messages count as seen and received.
			app.MapGet("/abrir_conversacion", (HttpRequest q) =>
			{
				Conversacion c = DeLosDos(q.QI("codusuario"), q.QI("codAmigo"));
				if (c == null) return Respuesta.D(false);
				foreach (Mensaje m in De(c.codigo).Where(m => m.codAmigo == q.QI("codusuario")))
					m.visto = m.leido = true;
				return Respuesta.D(true);
			});

			app.MapGet("/Insert_Mensaje", (HttpRequest q) =>
			{
				if (Conversacion(q.QI("codConversacion")) == null) return Respuesta.D(-1);
				var m = new Mensaje
				{
					codigo = Almacen.Siguiente(mensajes, x => x.codigo), codConversacion = q.QI("codConversacion"), codUsuario = q.QI("codUsuario"),
					codAmigo = q.QI("codAmigo"), mensaje = q.Q("mensaje"), link = q.Q("link"), imagen = q.Q("imagen"), video = q.Q("video"), fecha = DateTime.Now
				};
				mensajes.Add(m);
				return Respuesta.D(m.codigo);
			});

			app.MapGet("/Update_conversacion", (HttpRequest q) =>
			{
				Conversacion c = Conversacion(q.QI("codConversacion"));
				if (c != null) c.fecha = DateTime.Now;
				return Respuesta.D(c != null);
			});

			app.MapGet("/Set_visto", (HttpRequest q) =>
			{
				Conversacion c = Conversacion(q.QI("codConversacion"));
				if (c == null) return Respuesta.D(false);
				foreach (Mensaje m in De(c.codigo).Where(m => m.codAmigo == q.QI("codUsuario"))) m.visto = true;
				return Respuesta.D(true);
			});

			// The friend's messages that have not reached the member's open conversation yet, oldest first; the
			// member gets them now, so they are marked read for that member.
			app.MapGet("/mensajes_no_leidos", (HttpRequest q) =>
			{
				Conversacion c = Conversacion(q.QI("codConversacion"));
				if (c == null) return Respuesta.D(new List<object>());
				List<Mensaje> nuevos = De(c.codigo).Where(m => m.codAmigo == q.QI("codUsuario") && !m.leido).OrderBy(m => m.fecha).ThenBy(m => m.codigo).ToList();
				foreach (Mensaje m in nuevos) m.leido = true;
				return Respuesta.D(nuevos.Select(Item).ToList());
			});

			// After a full load: the messages each member has seen (Set_visto) are read.
			app.MapGet("/update_conversacion_leido", (HttpRequest q) =>
			{
				Conversacion c = Conversacion(q.QI("codConversacion"));
				if (c == null) return Respuesta.D(false);
				foreach (Mensaje m in De(c.codigo).Where(m => m.visto)) m.leido = true;
				return Respuesta.D(true);
			});

			// Messages to the member that are neither seen nor notified yet.
			app.MapGet("/mensajes_sin_leer", (HttpRequest q) =>
			{
				Usuario u = almacen.Usuario(q.QI("codUsuario"));
				if (u == null) return Respuesta.D(new List<object>());
				return Respuesta.D(mensajes.Where(m => m.codAmigo == u.codigo && !m.visto && !m.notificado).OrderBy(m => m.fecha)
					.Select(m => new { m.codigo, m.codConversacion, usuario = Nombre(almacen.Usuario(m.codUsuario)), mensaje = m.mensaje != string.Empty ? m.mensaje : m.link, u.notificaciones })
					.ToList());
			});

			app.MapGet("/setNotificado", (HttpRequest q) =>
			{
				Mensaje m = mensajes.FirstOrDefault(x => x.codigo == q.QI("cod"));
				if (m != null) m.notificado = true;
				return Respuesta.D(m != null);
			});

			// "True" when codUsuario has blocked codAmigo; "False" when they are friends or codUsuario has asked
			// codAmigo for friendship; "ezlaguna" otherwise.
			app.MapGet("/Comprobar_Usuario", (HttpRequest q) =>
			{
				int a = q.QI("codUsuario"), b = q.QI("codAmigo");
				if (almacen.Bloqueos.Any(x => x.usuario == a && x.bloqueado == b)) return Respuesta.D("True");
				return Respuesta.D(RutasMiembros.Amigos(almacen, a, b) || RutasMiembros.Solicitud(almacen, a, b) ? "False" : "ezlaguna");
			});

			app.MapGet("/Bloquear_Usuario", (HttpRequest q) =>
			{
				int a = q.QI("codUsuario"), b = q.QI("codAmigo");
				if (!almacen.Bloqueos.Any(x => x.usuario == a && x.bloqueado == b))
					almacen.Bloqueos.Add(new Bloqueo { usuario = a, bloqueado = b });
				return Respuesta.D(true);
			});

			app.MapGet("/Desbloquear_Usuario", (HttpRequest q) =>
				Respuesta.D(almacen.Bloqueos.RemoveAll(x => x.usuario == q.QI("codUsuario") && x.bloqueado == q.QI("codAmigo")) > 0));

			app.MapGet("/Insert_Denuncia", (HttpRequest q) =>
			{
				var d = new Denuncia
				{
					codigo = Almacen.Siguiente(denuncias, x => x.codigo), codUsuario = q.QI("codUsuario"), codAmigo = q.QI("codAmigo"),
					codConversacion = q.QI("codConversacion"), tipo = q.Q("tipo"), motivo = q.Q("motivo"), fecha = DateTime.Now
				};
				denuncias.Add(d);
				return Respuesta.D(d.codigo);
			});

			// Uploads: the body is the file itself; the reply is the stored name, served under /idcontent/chat/.
			app.MapPost("/SubirImagenChat", (HttpRequest q) => Subir(q, ".jpg"));

			app.MapPost("/SubirVideoChat", (HttpRequest q) => Subir(q, ".mp4"));
		}
	}
}
