// Stand-in for the room device that the app commands: each address given as an argument is one
// room listening on http://ADDRESS:8080/, keeping its own state. It runs until Ctrl+C or end of input.
using System.Net;

var salas = args.Select(address => new Sala(address)).ToList();
Console.WriteLine($"Salas em {string.Join(", ", args)}, porta 8080.");
while (Console.ReadLine() != null)
{
}
salas.ForEach(sala => sala.Dispose());

/// <summary>One room: POST /start?minutos=N, POST /stop and GET /status.</summary>
public sealed class Sala : IDisposable
{
    readonly string address;
    readonly HttpListener listener = new();
    DateTime? fim;

    public Sala(string address)
    {
        this.address = address;
        listener.Prefixes.Add($"http://{address}:8080/");
        listener.Start();
        _ = Servir();
    }

    public string Status()
    {
        lock (listener)
        {
            var restante = fim - DateTime.UtcNow;
            return restante > TimeSpan.Zero
                ? $"Em uso, {Math.Ceiling(restante.Value.TotalMinutes)} minutos restantes."
                : "Livre.";
        }
    }

    async Task Servir()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception) when (!listener.IsListening)
            {
                return;
            }
            var (codigo, texto) = Responder(context.Request);
            Console.WriteLine($"{address}: {context.Request.HttpMethod} {context.Request.Url!.PathAndQuery} -> {codigo} {texto}");
            context.Response.StatusCode = codigo;
            context.Response.ContentType = "text/plain; charset=utf-8";
            var corpo = System.Text.Encoding.UTF8.GetBytes(texto);
            context.Response.OutputStream.Write(corpo);
            context.Response.Close();
        }
    }

    (int, string) Responder(HttpListenerRequest request)
    {
        lock (listener)
        {
            switch (request.HttpMethod, request.Url!.AbsolutePath)
            {
                case ("POST", "/start"):
                    if (!int.TryParse(request.QueryString["minutos"], out var minutos) || minutos <= 0)
                        return (400, "Minutos inválidos.");
                    fim = DateTime.UtcNow.AddMinutes(minutos);
                    return (200, $"Sala iniciada por {minutos} minutos.");
                case ("POST", "/stop"):
                    fim = null;
                    return (200, "Sala parada.");
                case ("GET", "/status"):
                    return (200, Status());
                default:
                    return (404, "Não encontrado.");
            }
        }
    }

    public void Dispose() => listener.Close();
}
