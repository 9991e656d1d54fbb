// Part of the replacement of the app's web service: the reply form of its script service.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;

/// <summary>
/// Replies in the script-service form: {"d": value}; a list travels as JSON text inside the string d,
/// a double quote inside a text as ComIlla, and ' < > &amp; as \u0027 \u003c \u003e \u0026 in lower-case hex.
/// </summary>

namespace Servicio
{
	public static class Respuesta
	{
		private static readonly JsonSerializerOptions opciones = new JsonSerializerOptions
		{
			Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
			IncludeFields = true
		};

		public static string Json(object valor)
		{
			return JsonSerializer.Serialize(valor, opciones);
		}

		/// <summary>{"d": value}: a string as it is, a list serialized twice, anything else as JSON.</summary>
		public static IResult D(object valor)
		{
			// A double quote inside a text value travels as ComIlla, as the app's readers turn it back.
			string d = Regex.Replace(Json(valor), @"(?<!\\)((?:\\\\)*)\\""", "$1ComIlla");
			string texto = (valor is IEnumerable && !(valor is string) ? Json(new { d }) : "{\"d\":" + d + "}")
				.Replace("'", "\\u0027").Replace("<", "\\u003c").Replace(">", "\\u003e").Replace("&", "\\u0026");
			return Results.Text(texto, "application/json; charset=utf-8");
		}

		/// <summary>A date as the service writes it, /Date(ms)/.</summary>
		public static string Fecha(DateTime fecha)
		{
			return "/Date(" + new DateTimeOffset(fecha).ToUnixTimeMilliseconds() + ")/";
		}

		public static string Q(this HttpRequest request, string clave)
		{
			return request.Query[clave].ToString();
		}

		public static int QI(this HttpRequest request, string clave)
		{
			return int.TryParse(request.Query[clave].ToString(), out int n) ? n : 0;
		}

		/// <summary>A comma-separated list of codes, such as the affinities the app sends.</summary>
		public static List<int> QL(this HttpRequest request, string clave)
		{
			return request.Query[clave].ToString().Split(',').Select(c => int.TryParse(c.Trim(), out int n) ? n : 0).Where(n => n > 0).ToList();
		}
	}
}
