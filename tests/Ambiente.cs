/*
 * Base for the tests that need the service. Building an instance makes a new temporary folder the
 * process's current directory and starts ServidorTallano on a free loopback port. Dispose stops
 * the server, restores the old directory and deletes the folder, along with everything the plugin
 * wrote there. The helpers read sample requests from amostras, send a lot through the plugin and
 * pull element values out of a response.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using System.Xml.Serialization;
using nfsecomum;
using plugins;
using tallano_ws;

namespace tests
{
    // Cada teste roda numa pasta de trabalho nova, com o stand-in do serviço numa porta livre de loopback.
    public abstract class Ambiente : IDisposable
    {
        protected readonly IPluginSolucao plugin = new plugin_tallano();
        protected readonly X509Certificate2 certificado = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "certificado_teste.pfx"), "1234");
        protected readonly ServidorTallano servidor;
        /// <summary>
        /// Read in the field initializer, which runs before the constructor changes the directory,
        /// so Dispose can restore it.
        /// </summary>
        private readonly string pastaAnterior = Environment.CurrentDirectory;
        private readonly string pasta = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        protected Ambiente()
        {
            Environment.CurrentDirectory = Directory.CreateDirectory(pasta).FullName;
            // Port 0 lets the OS pick a free port, and stopping the listener releases it for the
            // server.
            TcpListener livre = new TcpListener(IPAddress.Loopback, 0);
            livre.Start();
            int porta = ((IPEndPoint)livre.LocalEndpoint).Port;
            livre.Stop();
            servidor = new ServidorTallano("http://127.0.0.1:" + porta + "/nfsews/");
            servidor.Iniciar();
        }

        public void Dispose()
        {
            servidor.Parar();
            Environment.CurrentDirectory = pastaAnterior;
            Directory.Delete(pasta, true);
        }

        protected static T Amostra<T>(string nome)
        {
            using (StreamReader leitor = File.OpenText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "amostras", nome)))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(leitor);
            }
        }

        protected string Enviar(nfsetipos.BeltaroEnviarLoteRpsEnvio envio)
        {
            string resposta = "";
            plugin.BeltaroEnviarLoteRps(envio, servidor.Url, certificado, ref resposta);
            return resposta;
        }

        protected static string[] Valores(string xml, string nome)
        {
            // Matches on local names only, so namespaces are ignored. Values keep document order,
            // and no match gives an empty array.
            return XDocument.Parse(xml).Descendants().Where(e => e.Name.LocalName == nome).Select(e => e.Value).ToArray();
        }
    }
}
