using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using System.Collections.Generic;

namespace SalaManagerApp
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Room addresses in button order: the zero-based index parsed from a button's
        /// CommandParameter selects the entry here.
        /// </summary>
        List<string> salaIps;
        /// <summary>
        /// Refresh generation counter, bumped by each status refresh so an older refresh can tell
        /// that a newer one has started.
        /// </summary>
        int atualizacao;

        public MainPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reloading on every appearance means addresses saved to Preferences while another
            // page was shown take effect when this page returns.
            CarregarIPs();
        }

        void CarregarIPs()
        {
            // Ten entries, where index 0 is room 1; a saved preference replaces the built-in
            // default for its key.
            salaIps = new List<string>
            {
                Preferences.Get("Sala1IP", "192.168.15.6"),
                Preferences.Get("Sala2IP", "192.168.1.101"),
                Preferences.Get("Sala3IP", "192.168.1.102"),
                Preferences.Get("Sala4IP", "192.168.1.103"),
                Preferences.Get("Sala5IP", "192.168.1.104"),
                Preferences.Get("Sala6IP", "192.168.1.105"),
                Preferences.Get("Sala7IP", "192.168.1.106"),
                Preferences.Get("Sala8IP", "192.168.1.107"),
                Preferences.Get("Sala9IP", "192.168.1.108"),
                Preferences.Get("Sala10IP", "192.168.1.109")
            };
        }

        async Task EnviarComando(string ip, string comando)
        {
            // A fresh client is created per command and disposed when the method ends.
            using var client = new HttpClient();
            var minutosTexto = MinutosEntry.Text;
            var minutos = 60; // valor padrão

            // Empty, non-numeric, zero or negative input keeps the 60-minute default: "abc" or
            // "-5" give 60, while "15" gives 15.
            if (int.TryParse(minutosTexto, out int valorLido) && valorLido > 0)
            {
                minutos = valorLido;
            }

            var url = comando == "start"
                ? $"http://{ip}:8080/{comando}?minutos={minutos}"
                : $"http://{ip}:8080/{comando}";

            try
            {
                // The status code is not checked, so a non-success reply's body is logged like a
                // normal answer.
                var resposta = await client.PostAsync(url, null); // POST sem corpo
                var resultado = await resposta.Content.ReadAsStringAsync();
                Console.WriteLine($"Resposta da sala ({ip}): {resultado}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Erro ao enviar comando para {ip}: {ex.Message}");
                // The user is alerted only when the request throws, not for error replies.
                await DisplayAlert("Erro", $"Falha ao enviar comando para {ip}.\n{ex.Message}", "OK");
            }
        }

        private async void OnStartSala(object sender, EventArgs e)
        {
            // A parameter that is missing or not an integer makes the click do nothing.
            if (sender is Button btn && int.TryParse(btn.CommandParameter?.ToString(), out int index))
            {
                await EnviarComando(salaIps[index], "start");
            }
        }

        private async void OnStopSala(object sender, EventArgs e)
        {
            if (sender is Button btn && int.TryParse(btn.CommandParameter?.ToString(), out int index))
            {
                await EnviarComando(salaIps[index], "stop");
            }
        }

        private async void OnAtualizarStatus(object sender, EventArgs e)
        {
            // Cleared first so repeated refreshes do not stack old labels under new ones; a refresh
            // still waiting when a newer one starts adds no more labels.
            var estaAtualizacao = ++atualizacao;
            StatusLayout.Children.Clear();

            using var client = new HttpClient();
            // Rooms are queried one after another, each awaited, so labels are added in room
            // order.
            for (int i = 0; i < salaIps.Count; i++)
            {
                var ip = salaIps[i];
                string statusTexto;
                try
                {
                    var url = $"http://{ip}:8080/status";
                    var resp = await client.GetAsync(url);
                    if (resp.IsSuccessStatusCode)
                    {
                        statusTexto = await resp.Content.ReadAsStringAsync();
                    }
                    else
                    {
                        statusTexto = "Erro ao obter status.";
                    }
                }
                catch
                {
                    // Any exception, such as a refused connection or timeout, is shown as
                    // unreachable instead of ending the loop.
                    statusTexto = "Sala inacessível.";
                }
                if (estaAtualizacao != atualizacao)
                {
                    return;
                }

                var label = new Label
                {
                    Text = $"Sala {i + 1}: {statusTexto}",
                    FontSize = 16,
                    TextColor = Colors.Black
                };
                StatusLayout.Children.Add(label);
            }
        }

        private async void OnConfigClicked(object sender, EventArgs e)
        {
            // When this page is shown again after the pushed page, OnAppearing reloads the
            // addresses.
            await Navigation.PushAsync(new ConfigPage());
        }
    }
}
