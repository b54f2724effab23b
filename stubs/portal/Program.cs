// Stand-in for the administration's PHP portal that EvmeRio posts to, which can't be had here:
// it answers the app's five PHP files for the users of users.json, and records the token rows and recovery mails it is asked for.
using System.Collections.Concurrent;
using System.Text.Json;

Portal.Start(args.Length > 0 ? args[0] : "http://127.0.0.1:5080").WaitForShutdown();

public static class Portal
{
	public static readonly ConcurrentQueue<Dictionary<string, string>> TokenRows = new();
	public static readonly ConcurrentQueue<string> Mails = new();
	static readonly ConcurrentDictionary<string, string> sessions = new();

	/// <summary>
	/// Starts the portal on url (port 0 takes a free one); app.Urls then holds its address
	/// </summary>
	public static WebApplication Start(string url)
	{
		var users = JsonSerializer.Deserialize<List<Dictionary<string, string>>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "users.json")));
		Dictionary<string, string> User(IFormCollection form, string user, string password) =>
			users.FirstOrDefault(u => u["user"] == form[user] && u["password"] == form[password]);

		var app = WebApplication.Create();
		app.Urls.Add(url);
		app.MapPost("/EvmeRio/Login.php", (HttpContext context, IFormCollection form) =>
		{
			var user = User(form, "user", "password");
			if (user == null)
				return "Usuario o contraseña incorrectos";
			var session = Guid.NewGuid().ToString("N");
			sessions[session] = user["user"];
			context.Response.Cookies.Append("PHPSESSID", session);
			return "OK";
		}).DisableAntiforgery();
		app.MapPost("/EvmeRio/TraeDatos.php", (IFormCollection form) =>
		{
			var user = User(form, "user", "password");
			return user == null ? "Usuario o contraseña incorrectos"
				: JsonSerializer.Serialize(new { edificio = user["edificio"], adm = user["adm"], apto = user["apto"], id = user["id"] });
		}).DisableAntiforgery();
		app.MapPost("/EvmeRio/VerificoUsuarioClave.php", (HttpContext context, IFormCollection form) =>
		{
			var user = User(form, "usuario", "clave");
			var session = context.Request.Cookies["PHPSESSID"];
			return user != null && session != null && sessions.TryGetValue(session, out var name) && name == user["user"] && user["adm"] == form["adm"]
				? form["url"] + "inicio.php?id=" + user["id"] : "";
		}).DisableAntiforgery();
		app.MapPost("/EvmeRio/RecuperarClave.php", (IFormCollection form) =>
		{
			string email = form["email"];
			var user = users.FirstOrDefault(u => u["email"] == email);
			if (string.IsNullOrEmpty(email))
				return "Ingrese su email";
			if (user == null)
				return "El email no está registrado";
			var mail = "Para: " + email + " - Recuperación de contraseña del usuario " + user["user"];
			Mails.Enqueue(mail);
			Console.WriteLine(mail);
			return "OK";
		}).DisableAntiforgery();
		app.MapPost("/EvmeRio/InsertarTokenNotificaciones.php", (IFormCollection form) =>
		{
			var row = form.ToDictionary(field => field.Key, field => field.Value.ToString());
			TokenRows.Enqueue(row);
			Console.WriteLine("Token: " + string.Join(", ", row.Select(field => field.Key + "=" + field.Value)));
			return "OK";
		}).DisableAntiforgery();
		app.Start();
		return app;
	}
}
