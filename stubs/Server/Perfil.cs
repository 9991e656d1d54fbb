using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servicio
{
	/// <summary>Endpoints of my profile, photos, affinities, settings, language and information.</summary>
	public static class RutasPerfil
	{
		public static void Mapear(WebApplication app, Almacen almacen)
		{
		}
	}
}
