// Part of the replacement of the app's web service: stored files, served under /idcontent.
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

/// <summary>Stored files, served back under /idcontent/&lt;folder&gt;/&lt;name&gt;.</summary>

namespace Servicio
{
	public static class Archivos
	{
		public static void Mapear(WebApplication app, Almacen almacen)
		{
			app.MapGet("/idcontent/{**ruta}", (string ruta) =>
				almacen.archivos.TryGetValue(ruta, out byte[] datos)
					? Results.Bytes(datos, ruta.EndsWith(".png") ? "image/png" : "image/jpeg")
					: Results.NotFound());
		}

		/// <summary>Stores an upload (the request's raw body) under a new name in the folder and gives that name.</summary>
		public static async Task<string> Guardar(Almacen almacen, string carpeta, HttpRequest q, string extension)
		{
			var datos = new MemoryStream();
			await q.Body.CopyToAsync(datos);
			string nombre = System.Guid.NewGuid().ToString("N") + extension;
			almacen.archivos[carpeta + "/" + nombre] = datos.ToArray();
			return nombre;
		}
	}
}
