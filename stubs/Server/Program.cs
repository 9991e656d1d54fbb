// Small working replacement of the app's web service (an ASP.NET script service answering GETs with
// {"d": ...}) and of the Google Places calls. State lives in memory, loaded from seed.json.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Servicio
{
	public static class Servidor
	{
		public static void Main(string[] args)
		{
			Crear(args).Run();
		}

		/// <summary>The service, ready to start; the address comes from --urls (127.0.0.1).</summary>
		public static WebApplication Crear(string[] args)
		{
			WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
			builder.Logging.SetMinimumLevel(LogLevel.Warning);
			var almacen = new Almacen(System.IO.Path.Combine(AppContext.BaseDirectory, "seed.json"));
			builder.Services.AddSingleton(almacen);
			WebApplication app = builder.Build();
			var turno = new SemaphoreSlim(1, 1);
			app.Use(async (context, next) =>
			{
				// One request at a time against the state; "//" in a path counts as "/" (the chat video's address that Chats.OnClick plays has one).
				context.Request.Path = new PathString(Regex.Replace(context.Request.Path.Value ?? "/", "/{2,}", "/"));
				await turno.WaitAsync();
				try { await next(); }
				finally { turno.Release(); }
			});
			// Routing after the rewrite above, so that a "//" path finds its endpoint.
			app.UseRouting();
			Archivos.Mapear(app, almacen);
			RutasInicio.Mapear(app, almacen);
			Lugares.Mapear(app, almacen);
			RutasAfinidades.Mapear(app, almacen);
			RutasMuro.Mapear(app, almacen);
			RutasMiembros.Mapear(app, almacen);
			RutasChats.Mapear(app, almacen);
			RutasConsultas.Mapear(app, almacen);
			RutasPerfil.Mapear(app, almacen);
			RutasAgenda.Mapear(app, almacen);
			return app;
		}

		/// <summary>Starts the service on a free local port and gives its base address, for tests.</summary>
		public static WebApplication Arrancar(out string direccion)
		{
			WebApplication app = Crear(new[] { "--urls", "http://127.0.0.1:0" });
			app.StartAsync().GetAwaiter().GetResult();
			direccion = app.Services.GetService(typeof(Microsoft.AspNetCore.Hosting.Server.IServer)) is Microsoft.AspNetCore.Hosting.Server.IServer s
				? s.Features.Get<IServerAddressesFeature>().Addresses.First() : null;
			return app;
		}
	}
}
