// Part of the replacement of the app's web service: its in-memory state, loaded from seed.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;

/// <summary>
/// The service's state, in memory for the life of the process: each table of seed.json read on first
/// use into a list of its record type, and the stored files.
/// </summary>

namespace Servicio
{
	public class Almacen
	{
		private readonly JsonObject semilla;
		private readonly Dictionary<string, object> tablas = new Dictionary<string, object>();
		private static readonly JsonSerializerOptions opciones = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true };

		/// <summary>Stored files by "folder/name".</summary>
		public readonly Dictionary<string, byte[]> archivos = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

		public Almacen(string rutaSemilla)
		{
			semilla = JsonNode.Parse(File.ReadAllText(rutaSemilla)).AsObject();
			byte[] blanco = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(rutaSemilla), "blank.png"));
			foreach (JsonNode imagen in semilla["imagenes"].AsArray())
				archivos[imagen.GetValue<string>()] = blanco;
		}

		/// <summary>The table of that name, read from the seed the first time.</summary>
		public List<T> Tabla<T>(string nombre)
		{
			if (!tablas.TryGetValue(nombre, out object tabla))
			{
				JsonNode nodo = semilla[nombre];
				tabla = nodo == null ? new List<T>() : nodo.Deserialize<List<T>>(opciones);
				tablas[nombre] = tabla;
			}
			return (List<T>)tabla;
		}

		/// <summary>A value of the seed that is no table, such as a text.</summary>
		public JsonNode Valor(string nombre)
		{
			return semilla[nombre];
		}

		public List<Usuario> Usuarios { get { return Tabla<Usuario>("usuarios"); } }
		public List<Relacion> Relaciones { get { return Tabla<Relacion>("relaciones"); } }
		public List<Bloqueo> Bloqueos { get { return Tabla<Bloqueo>("bloqueos"); } }

		public Usuario Usuario(int codigo)
		{
			return Usuarios.FirstOrDefault(u => u.codigo == codigo);
		}

		/// <summary>The last code handed out in each table, so that a deleted record's code is not given again.</summary>
		private static readonly ConditionalWeakTable<object, StrongBox<int>> ultimos = new ConditionalWeakTable<object, StrongBox<int>>();

		/// <summary>The next code of a table: one past the highest it ever held.</summary>
		public static int Siguiente<T>(List<T> tabla, Func<T, int> codigo)
		{
			return ++ultimos.GetValue(tabla, t => new StrongBox<int>(tabla.Count == 0 ? 0 : tabla.Max(codigo))).Value;
		}
	}

	/// <summary>A member, with the record's fields that the app reads.</summary>
	public class Usuario
	{
		public int codigo;
		public string email = string.Empty;
		public string pass = string.Empty;
		public string nombre = string.Empty;
		public string apellidos = string.Empty;
		public string telefono = string.Empty;
		public string descripcion1 = string.Empty;
		public string descripcion2 = string.Empty;
		public string avatar = string.Empty;
		public string fondo = string.Empty;
		public string ubicacion = string.Empty;
		public string pueblo = string.Empty;
		public string estado = string.Empty;
		public string sexo = string.Empty;
		/// <summary>dd/MM/yyyy.</summary>
		public string fechaNacimiento = string.Empty;
		public int roleCod = 1;
		public int idioma = 1;
		public string latitud = string.Empty;
		public string longitud = string.Empty;
		public bool notificaciones = true;
		public bool soloamigos;
		public int tokens;
		public bool adminComentarios;
		public bool vistoBienvenida;
		public List<int> afinidades = new List<int>();
		/// <summary>A specialist's online consultation service is on.</summary>
		public bool servicioOnline;
		/// <summary>A specialist's stated response time, shown as written ("" when none).</summary>
		public string tiempoRespuesta = string.Empty;
		public string provincia = string.Empty;
	}

	/// <summary>
	/// Two members' relation: estado "amigo" (friends, one record for the pair) or "solicitud"
	/// (usuario asked amigo for friendship, not answered yet).
	/// </summary>
	public class Relacion
	{
		public int usuario;
		public int amigo;
		public string estado = "amigo";
	}

	/// <summary>usuario has blocked bloqueado.</summary>
	public class Bloqueo
	{
		public int usuario;
		public int bloqueado;
	}
}
