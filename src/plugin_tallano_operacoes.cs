using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
using nfsecomum;
using sn = nfse_tallano;
using proxy = proxy_tallano;

namespace plugins
{
    public partial class plugin_tallano
    {
        public void BeltaroEnviarLoteRpsSincrono(nfsetipos.BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int reservado1, int reservado2, ref string resposta)
        {
            Log.WriteLine("plugin_tallano BeltaroEnviarLoteRpsSincrono " + VERSAO);

            sn.EnviarLoteRpsSincronoEnvio enviarLoteRpsEnvio = this.ConverteEnviarLoteRpsEnvioSincrono(envio);

            String orig = Serializa(enviarLoteRpsEnvio);
            Log.WriteLine("ENVIO convertido\r\n" + orig);

            proxy.NfseWS wsProxy = new proxy.NfseWS();
            wsProxy.Url = url;
            wsProxy.ClientCertificates.Add(certificado);
            resposta = wsProxy.RecepcionarLoteRpsSincrono(CABECALHO, orig);
            Log.WriteLine("RESPOSTA\r\n" + resposta);

            // Para as consultas: o lote inteiro e a CompNfse de cada RPS
            string cnpj = enviarLoteRpsEnvio.LoteRps.Prestador.CpfCnpj.Item;
            File.WriteAllText(CaminhoNaPasta("controle", cnpj + "." + enviarLoteRpsEnvio.LoteRps.NumeroLote), resposta);

            XmlDocument xmlResposta = new XmlDocument();
            xmlResposta.LoadXml(resposta);
            foreach (XmlElement compNfse in xmlResposta.GetElementsByTagName("CompNfse"))
            {
                string numeroRps = compNfse.GetElementsByTagName("IdentificacaoRps")[0]["Numero"].InnerText;
                File.WriteAllText(CaminhoNaPasta("controle", cnpj + "." + numeroRps), compNfse.OuterXml);
            }
        }

        private static string Serializa(object objeto)
        {
            MemoryStream stream = new MemoryStream();
            XmlSerializer serializer = new XmlSerializer(objeto.GetType());
            serializer.Serialize(stream, objeto);
            return Encoding.UTF8.GetString(stream.ToArray());
        }
    }
}
