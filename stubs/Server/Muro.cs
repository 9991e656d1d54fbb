using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servicio
{
	/// <summary>Endpoints of the wall: posts, replies and likes.</summary>
	public static class RutasMuro
	{
		public static void Mapear(WebApplication app, Almacen almacen)
		{
		}
	}
}
