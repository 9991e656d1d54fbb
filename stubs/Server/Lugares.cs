// Replacement of the two Google Places calls, answered from the seed's places.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servicio
{
	/// <summary>The two Google Places calls (autocomplete and details), answered from the seed's places.</summary>
	public static class Lugares
	{
		public class Lugar
		{
			public string place_id;
			public string descripcion;
			public List<string> types = new List<string>();
			public double lat;
			public double lng;
		}

		public static void Mapear(WebApplication app, Almacen almacen)
		{
			app.MapGet("/maps/api/place/autocomplete/json", (HttpRequest q) =>
			{
				string entrada = q.Q("input").Trim();
				bool ciudades = q.Q("types") == "(cities)";
				IEnumerable<Lugar> hallados = almacen.Tabla<Lugar>("lugares")
					.Where(l => entrada != string.Empty && Comparar(l.descripcion).Contains(Comparar(entrada)) && (!ciudades || l.types.Contains("locality")));
				string predicciones = string.Join(",", hallados.Select(l =>
					"{\"description\":" + Respuesta.Json(l.descripcion) + ",\"place_id\":" + Respuesta.Json(l.place_id) + ",\"types\":" + Respuesta.Json(l.types) + "}"));
				return Results.Text("{\"predictions\":[" + predicciones + "],\"status\":\"OK\"}", "application/json; charset=utf-8");
			});

			// Google writes its details pretty-printed, "key" : value, and the app cuts formatted_address out by that spacing.
			app.MapGet("/maps/api/place/details/json", (HttpRequest q) =>
			{
				Lugar l = almacen.Tabla<Lugar>("lugares").FirstOrDefault(x => x.place_id == q.Q("placeid"));
				if (l == null) return Results.Text("{\n   \"status\" : \"NOT_FOUND\"\n}", "application/json");
				string texto = "{\n   \"result\" : {\n      \"formatted_address\" : " + Respuesta.Json(l.descripcion)
					+ ",\n      \"geometry\" : {\n         \"location\" : {\n            \"lat\" : " + l.lat.ToString(CultureInfo.InvariantCulture)
					+ ",\n            \"lng\" : " + l.lng.ToString(CultureInfo.InvariantCulture) + "\n         }\n      },\n      \"place_id\" : " + Respuesta.Json(l.place_id)
					+ "\n   },\n   \"status\" : \"OK\"\n}";
				return Results.Text(texto, "application/json; charset=utf-8");
			});
		}

		/// <summary>Lower case without accents, for matching what is typed.</summary>
		public static string Comparar(string s)
		{
			string d = s.Normalize(NormalizationForm.FormD);
			return new string(d.Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray()).ToLowerInvariant();
		}
	}
}
