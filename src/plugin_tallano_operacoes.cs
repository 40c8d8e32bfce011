/*
 * These are two operations of the Tallano plug-in and the serializer they share. Each converts the
 * caller's nfsetipos request into an nfse_tallano request, serializes it with Serializa and logs
 * it. It then posts it through a new NfseWS bound to the given url and certificate, with CABECALHO
 * as the header message. The synchronous send stores the raw reply, and each CompNfse in it, as
 * files in the controle folder, named by CNPJ and by lot or RPS number. The cancellation
 * deserializes the reply and converts it back to the caller's format before returning it in
 * resposta.
 */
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
            // Attached so that each request presents this certificate for TLS client
            // authentication.
            wsProxy.ClientCertificates.Add(certificado);
            resposta = wsProxy.RecepcionarLoteRpsSincrono(CABECALHO, orig);
            Log.WriteLine("RESPOSTA\r\n" + resposta);

            // Para as consultas: o lote inteiro e a CompNfse de cada RPS
            string cnpj = enviarLoteRpsEnvio.LoteRps.Prestador.CpfCnpj.Item;
            // Written before the reply is parsed, so the raw text is kept even when LoadXml later
            // throws. For CNPJ 123 and lot 15, the file is 123.15 in the controle folder, and an
            // existing one is overwritten.
            File.WriteAllText(CaminhoNaPasta("controle", cnpj + "." + enviarLoteRpsEnvio.LoteRps.NumeroLote), resposta);

            XmlDocument xmlResposta = new XmlDocument();
            xmlResposta.LoadXml(resposta);
            foreach (XmlElement compNfse in xmlResposta.GetElementsByTagName("CompNfse"))
            {
                // Takes the Numero child of the first IdentificacaoRps under this CompNfse. If
                // either is missing, this line throws after the files before it were already
                // written.
                string numeroRps = compNfse.GetElementsByTagName("IdentificacaoRps")[0]["Numero"].InnerText;
                File.WriteAllText(CaminhoNaPasta("controle", cnpj + "." + numeroRps), compNfse.OuterXml);
            }
        }

        public void BeltaroCancelarNfse(nfsetipos.BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_tallano BeltaroCancelarNfse " + VERSAO);

            String orig = Serializa(this.ConverteCancelarNfseEnvio(envio.CancelarNfseEnvio));
            Log.WriteLine("ENVIO convertido\r\n" + orig);

            proxy.NfseWS wsProxy = new proxy.NfseWS();
            wsProxy.Url = url;
            wsProxy.ClientCertificates.Add(certificado);
            string resp = wsProxy.CancelarNfse(CABECALHO, orig);
            Log.WriteLine("RESPOSTA\r\n" + resp);

            XmlSerializer serializer = new XmlSerializer(typeof(sn.CancelarNfseResposta));
            sn.CancelarNfseResposta orig1 = (sn.CancelarNfseResposta)serializer.Deserialize(new StringReader(resp));

            bool erros = false;
            resposta = Serializa(this.ConverteCancelarNfseResposta(orig1, resp, ref erros));
            Log.WriteLine("RESPOSTA convertida\r\n" + resposta);
        }

        /// <summary>
        /// Serializes with the object's runtime type, so the root element is that class's name, and
        /// decodes the stream's bytes as UTF-8.
        /// </summary>
        private static string Serializa(object objeto)
        {
            MemoryStream stream = new MemoryStream();
            XmlSerializer serializer = new XmlSerializer(objeto.GetType());
            serializer.Serialize(stream, objeto);
            return Encoding.UTF8.GetString(stream.ToArray());
        }
    }
}
