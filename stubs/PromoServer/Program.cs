// Small working replacement of the cross-promotion server. On a loopback port it answers the game's
// POST with the entries of a catalogue file ("app_id;text;img_url", one a line) joined by "</br>",
// and serves the image files that lie beside the catalogue. The game reaches it through http_proxy.
// Start: dotnet run --project stubs/PromoServer -- CATALOGUE PORT
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

string catalogue = Path.GetFullPath(args[0]);
WebApplication app = WebApplication.Create();
app.Urls.Add("http://127.0.0.1:" + args[1]);
app.MapPost("/index.php", () => string.Join("</br>", File.ReadAllLines(catalogue).Where(line => line != "")));
app.MapGet("/{file}", (string file) =>
{
    string path = Path.Combine(Path.GetDirectoryName(catalogue), Path.GetFileName(file));
    return File.Exists(path) ? Results.File(path, "image/png") : Results.NotFound();
});
app.Run();
