using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servicio
{
	/// <summary>Endpoints of the agenda's events.</summary>
	public static class RutasAgenda
	{
		public static void Mapear(WebApplication app, Almacen almacen)
		{
		}
	}
}
