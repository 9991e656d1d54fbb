using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servicio
{
	/// <summary>Endpoints of paid consultations, tokens, purchase logs and the specialists' service and billing data.</summary>
	public static class RutasConsultas
	{
		public static void Mapear(WebApplication app, Almacen almacen)
		{
		}
	}
}
