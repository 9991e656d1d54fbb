using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servicio
{
	/// <summary>Endpoints of chats: conversations, messages, blocks and reports.</summary>
	public static class RutasChats
	{
		public static void Mapear(WebApplication app, Almacen almacen)
		{
		}
	}
}
