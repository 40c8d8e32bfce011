// Exemplo: faz a parte do integrador que carrega o plug-in, e nada mais: lê o pedido XML no modelo
// nfsetipos, chama a operação por IPluginSolucao e imprime a resposta.
// Uso: mono host.exe <operacao> [pedido.xml] [url] [certificado.pfx] [senha]
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using nfsecomum;
using nfsetipos;

namespace exemplo
{
    public static class Program
    {
        /// <summary>
        /// Opens arquivo as text and passes it to a new XmlSerializer for T. The using block closes
        /// the reader even when the XML does not fit T, and that exception then ends Main.
        /// </summary>
        private static T Le<T>(string arquivo)
        {
            using (StreamReader leitor = File.OpenText(arquivo))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(leitor);
            }
        }

        public static int Main(string[] args)
        {
            // Only versao can be run alone, because every other operation reads its request from
            // args[1]. With no arguments, or with one argument that is not versao, the usage line
            // is printed and 1 is returned before anything is loaded.
            if (args.Length == 0 || (args.Length == 1 && args[0] != "versao"))
            {
                Console.WriteLine("Uso: host <versao|enviar|consultarlote|consultarrps|consultarnfse|cancelar> [pedido.xml] [url] [certificado.pfx] [senha]");
                return 1;
            }

            IPluginSolucao plugin = new plugins.plugin_tallano();
            // When trailing arguments are missing, their positions fall back in turn to a local
            // service address, a certificate file beside the executable, and that file's fixed
            // password.
            string url = args.Length > 2 ? args[2] : "http://127.0.0.1:8085/nfsews/";
            string arquivoCertificado = args.Length > 3 ? args[3] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "certificado_teste.pfx");
            // The certificate is loaded before the operation is chosen, so an unreadable file or a
            // wrong password throws even for versao or an unknown operation.
            X509Certificate2 certificado = new X509Certificate2(arquivoCertificado, args.Length > 4 ? args[4] : "1234");
            // The plug-in fills this through ref and it is printed unchanged; it stays empty if an
            // operation writes nothing to it.
            string resposta = "";

            switch (args[0])
            {
                case "versao":
                    // versao reads only the plug-in's own values, so url and certificate are
                    // loaded but not passed here.
                    string versao = "", producao = "", homologacao = "";
                    plugin.Versao(ref versao);
                    plugin.RetornaURLs(ref producao, ref homologacao);
                    resposta = "Versão: " + versao + "\nURL de produção: " + producao + "\nURL de homologação: " + homologacao;
                    break;
                case "enviar":
                    plugin.BeltaroEnviarLoteRps(Le<BeltaroEnviarLoteRpsEnvio>(args[1]), url, certificado, ref resposta);
                    break;
                case "consultarlote":
                    plugin.BeltaroConsultarLoteRps(Le<BeltaroConsultarLoteRpsEnvio>(args[1]), url, certificado, ref resposta);
                    break;
                case "consultarrps":
                    plugin.BeltaroConsultarNfseRps(Le<BeltaroConsultarNfseRpsEnvio>(args[1]), url, certificado, ref resposta);
                    break;
                case "consultarnfse":
                    plugin.BeltaroConsultarNfse(Le<BeltaroConsultarNfseEnvio>(args[1]), url, certificado, ref resposta);
                    break;
                case "cancelar":
                    plugin.BeltaroCancelarNfse(Le<BeltaroCancelarNfseEnvio>(args[1]), url, certificado, ref resposta);
                    break;
                // An unknown name returns 1 without printing resposta.
                default:
                    Console.WriteLine("Operação desconhecida: " + args[0]);
                    return 1;
            }

            Console.WriteLine(resposta);
            return 0;
        }
    }
}
