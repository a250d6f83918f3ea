/*
 * Tests the room buttons over real HTTP: room n is a Sala from the room stub listening at
 * 127.0.0.n:8080, and LoopbackIps points each Sala{n}IP there. After each tap a test asks the Sala
 * itself for its status, so it sees what the app sent. Every listener opened goes into listeners
 * and is closed by Dispose, which xUnit calls after each test, so port 8080 on those addresses is
 * free for the next.
 */
using System.Net;
using Xunit;

namespace SalaManagerApp.Tests;

/// <summary>The room buttons and "Atualizar Status" against rooms from stubs/SalaStub, all on loopback.</summary>
public sealed class RoomTests : IDisposable
{
    /// <summary>
    /// Read right after starting, a 60-minute room has about 59.99 minutes left, which Math.Ceiling
    /// in Sala.Status rounds back to 60.
    /// </summary>
    const string EmUso60 = "Em uso, 60 minutos restantes.";

    readonly List<IDisposable> listeners = [];

    // Room n is at 127.0.0.n; a room with no Sala started has no listener there.
    static Dictionary<string, string> LoopbackIps() =>
        Enumerable.Range(1, 10).ToDictionary(n => $"Sala{n}IP", n => $"127.0.0.{n}");

    Sala Room(int n)
    {
        var sala = new Sala($"127.0.0.{n}");
        listeners.Add(sala);
        return sala;
    }

    public void Dispose() => listeners.ForEach(listener => listener.Dispose());

    [Fact]
    public void IniciarSendsTheMinutesTypedOrSixtyToItsOwnRoom()
    {
        var salas = Enumerable.Range(1, 5).Select(Room).ToList();
        var app = new RunningApp(LoopbackIps());

        app.Type("Ex: 60", "45");
        app.Tap("Iniciar Sala 1");
        Assert.Equal("Em uso, 45 minutos restantes.", salas[0].Status());
        Assert.Equal("Livre.", salas[1].Status());

        // Empty, not a number, not positive: each keeps the default of 60.
        app.Type("Ex: 60", "");
        app.Tap("Iniciar Sala 2");
        app.Type("Ex: 60", "abc");
        app.Tap("Iniciar Sala 3");
        app.Type("Ex: 60", "0");
        app.Tap("Iniciar Sala 4");
        // salas[1..4] are rooms 2, 3 and 4, the three sent with the fallback; salas[4] is room 5,
        // never tapped.
        Assert.All(salas[1..4], sala => Assert.Equal(EmUso60, sala.Status()));
        Assert.Equal("Livre.", salas[4].Status());
    }

    [Fact]
    public void PararFreesAStartedRoom()
    {
        var sala = Room(1);
        var app = new RunningApp(LoopbackIps());

        app.Tap("Iniciar Sala 1");
        Assert.Equal(EmUso60, sala.Status());
        app.Tap("Parar Sala 1");
        Assert.Equal("Livre.", sala.Status());
    }

    [Fact]
    public void IpSavedOnTheConfigPageIsUsedAfterVoltar()
    {
        var sala = Room(1);
        var ips = LoopbackIps();
        ips["Sala1IP"] = "127.0.0.11";
        var app = new RunningApp(ips);

        app.Tap("Configurar IPs");
        app.Type("IP Sala 1", "127.0.0.1");
        app.Tap("Salvar Configuração");
        app.Tap("Voltar");
        app.Tap("Iniciar Sala 1");
        Assert.Equal(EmUso60, sala.Status());
    }

    [Fact]
    public void AtualizarStatusListsEachRoomInOrderAndReplacesTheList()
    {
        // No Sala for rooms 2 and 3: room 2 gets a listener that answers every request with 500,
        // and room 3 gets nothing at all.
        var salas = new[] { 1, 4, 5, 6, 7, 8, 9, 10 }.Select(Room).ToList();
        var erro = new HttpListener();
        erro.Prefixes.Add("http://127.0.0.2:8080/");
        erro.Start();
        listeners.Add(erro);
        _ = Task.Run(async () =>
        {
            while (true)
            {
                var context = await erro.GetContextAsync();
                context.Response.StatusCode = 500;
                context.Response.Close();
            }
        });
        var app = new RunningApp(LoopbackIps());
        app.Tap("Iniciar Sala 1");

        var expected = Enumerable.Range(1, 10).Select(n => n switch
        {
            1 => $"Sala 1: {EmUso60}",
            2 => "Sala 2: Erro ao obter status.",
            3 => "Sala 3: Sala inacessível.",
            _ => $"Sala {n}: Livre.",
        });
        app.Tap("Atualizar Status");
        Assert.Equal(expected, StatusLabels(app));
        // The second refresh must still give just these ten lines, so each refresh replaces the
        // earlier list.
        app.Tap("Atualizar Status");
        Assert.Equal(expected, StatusLabels(app));
    }

    [Fact]
    public void IniciarOnAnUnreachableRoomPrintsTheErrorAndTheAppGoesOn()
    {
        var sala = Room(2);
        var app = new RunningApp(LoopbackIps());
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            app.Tap("Iniciar Sala 1");
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Contains("Erro ao enviar comando para 127.0.0.1:", output.ToString());

        app.Tap("Iniciar Sala 2");
        Assert.Equal(EmUso60, sala.Status());
    }

    /// <summary>
    /// Buttons print as [n] text, so lines starting with Sala are the status labels.
    /// </summary>
    static IEnumerable<string> StatusLabels(RunningApp app) =>
        app.Host.Screen().Split(Environment.NewLine).Where(line => line.StartsWith("Sala "));
}
