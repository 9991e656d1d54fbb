using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servicio
{
	/// <summary>Endpoints of members, friendships, union, ratings and the specialists' profile data.</summary>
	public static class RutasMiembros
	{
		public static void Mapear(WebApplication app, Almacen almacen)
		{
		}
	}
}
